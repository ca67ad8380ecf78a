/*
 * Tooltip handler for view tooltip data that also reports visibility and the current text.
 * ShowTooltip takes plain text, and its shortcut and help link default to None.
 */
using Studio.Application.Services.Backend;
using Studio.DataModel.Preferences.DataTypes;
using Studio.UI.Handler;
using Studio.View.Data;

namespace Studio.Presentation.Services
{
	public interface ITooltipService : ITooltipHandler<TooltipViewData>
	{
		bool IsTooltipVisible { get; }
		string TooltipText { get; }
		void ShowTooltip(string text, KeyboardShortcut shortcut = KeyboardShortcut.None, ExternalLinkKeyEnum helpLinkKey = ExternalLinkKeyEnum.None);
	}
}
