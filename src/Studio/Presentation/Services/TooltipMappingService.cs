/*
 * Maps a view's tooltip key to full tooltip data by adding a shortcut and, for one key, a help
 * link from a fixed table, while keeping the view's text.
 */
using System.Collections.Generic;
using Studio.Application.Services.Backend;
using Studio.DataModel.Preferences.DataTypes;
using Studio.Presentation.Data;
using Studio.View.Data;

namespace Studio.Presentation.Services
{
    public class TooltipMappingService : ITooltipMappingService
    {
        /// <summary>
        /// Only three keys have entries, and none of them sets Text.
        /// </summary>
        private static readonly Dictionary<TooltipKey, StudioTooltipData> s_TooltipMapping = new()
        {
            [TooltipKey.Duplicate] = new StudioTooltipData
            {
                Shortcut = KeyboardShortcut.Duplicate,
                HelpLinkKey = ExternalLinkKeyEnum.DuplicateStudio
            },
            [TooltipKey.Delete] = new StudioTooltipData
            {
                Shortcut = KeyboardShortcut.DeleteBrick
            },
            [TooltipKey.PositionSnaps] = new StudioTooltipData
            {
                Shortcut = KeyboardShortcut.TogglePositionSnapping
            },
        };

        public StudioTooltipData MapTooltip(TooltipViewData viewData)
        {
            // Unmapped keys get a default struct with default shortcut and link values. Because
            // the result is a struct copy, the ??= below never alters the table. Text from the
            // table would win; otherwise the view's text fills it.
            StudioTooltipData tooltipViewData = s_TooltipMapping.GetValueOrDefault(viewData.Key);
            tooltipViewData.Text ??= viewData.Text;

            return tooltipViewData;
        }
    }
}
