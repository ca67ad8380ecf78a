/*
 * Shows tooltips on a panel created from the injected factory, adding the shortcut text and a
 * Ctrl+Click hint when a help link key is given. The last help link key shown is kept in a field,
 * and a click the panel intercepts opens the link for that key. Hover-exit events from the UI
 * camera hide the tooltip. Initialize subscribes to those events, and Dispose unsubscribes and
 * closes the panel.
 */
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.DataModel.Preferences.DataTypes;
using Studio.View.Data;
using Studio.View.Overlay;
using UI_Script.Toolkit.Views;
using Zenject;
using UnityEngine;
using System.Globalization;
using Studio.UI.Handler;
using Studio.Presentation.Data;
using Studio.Presentation.Services;

namespace Services
{
    public class TooltipService : ITooltipService, ITooltipHandler<TooltipViewData>, IInitializable, System.IDisposable
    {
        private readonly IKeyboardShortcutsMapService _keyboardShortcutsMapService;
        private readonly ITooltipPanel _tooltipPanel;
        private readonly ILinkHandler _linkHandler;
        private readonly IExternalLinksService _externalLinksService;
        private readonly ITooltipMappingService _tooltipMappingService;
        public static TooltipService Instance { get; private set; }
        public bool IsTooltipVisible => _tooltipPanel.IsVisible;
        public string TooltipText => _tooltipPanel.CurrentText;

        /// <summary>
        /// Overwritten by every ShowTooltip call and read by HandleTooltipPanelClicked.
        /// </summary>
        private ExternalLinkKeyEnum _helpLinkKey = ExternalLinkKeyEnum.None;


        public TooltipService(IKeyboardShortcutsMapService keyboardShortcutsMapService, TooltipPanel.Factory tooltipPanelFactory,
            ILinkHandler linkHandler, IExternalLinksService externalLinksService, ITooltipMappingService tooltipMappingService)
        {
            _keyboardShortcutsMapService = keyboardShortcutsMapService;
            _tooltipPanel = tooltipPanelFactory.Create();
            _linkHandler = linkHandler;
            _externalLinksService = externalLinksService;
            _tooltipMappingService = tooltipMappingService;
            _tooltipPanel.Clicked += HandleTooltipPanelClicked;
        }

        public void Initialize()
        {
            Instance = this;
            UICamera.onHover += HandleUICameraOnHover;
        }

        public void Dispose()
        {
            _tooltipPanel.Close();
            Instance = null;
            UICamera.onHover -= HandleUICameraOnHover;
        }

        public void ShowTooltip(string text, KeyboardShortcut shortcut = KeyboardShortcut.None, ExternalLinkKeyEnum helpLinkKey = ExternalLinkKeyEnum.None)
        {
            string tooltip = text;

            if (shortcut != KeyboardShortcut.None)
            {
                // Example: text "Save" with shortcut string "ctrl shift s" becomes "Save (Ctrl
                // Shift S)". ToTitleCase leaves fully uppercase words as they are, and a missing
                // or empty string adds nothing.
                if (_keyboardShortcutsMapService.TryGetShortcutString(shortcut, out var shortcutString))
                {
                    if (!string.IsNullOrEmpty(shortcutString))
                    {
                        tooltip += " (" + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(shortcutString) + ")";
                    }
                }
            }

            _helpLinkKey = helpLinkKey;
            if (helpLinkKey != ExternalLinkKeyEnum.None)
            {
                tooltip += $"\nCtrl + Click for more info";
            }

            _tooltipPanel.ShowTooltip(tooltip);
            // Clicks are intercepted only when a help link exists; otherwise they pass through to
            // the control underneath.
            _tooltipPanel.InterceptClicks = _helpLinkKey != ExternalLinkKeyEnum.None;
        }

        public void ShowTooltip(TooltipViewData data, string defaultText = null)
        {
            // This fills in the text only when the data has none, and it changes the caller's data
            // object.
            data.Text ??= defaultText;
            StudioTooltipData tooltipData = _tooltipMappingService.MapTooltip(data);
            ShowTooltip(tooltipData.Text, tooltipData.Shortcut, tooltipData.HelpLinkKey);
        }

        public bool ShouldStopClickPropagation(TooltipViewData data)
        {
            // A click is stopped only while Ctrl or Command is held and the mapped tooltip has a
            // help link, which matches the Ctrl+Click hint shown in the text.
            if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl)
            {
                return false;
            }

            var tooltipData = _tooltipMappingService.MapTooltip(data);
            return tooltipData.HelpLinkKey != ExternalLinkKeyEnum.None;
        }

        public void HideTooltip()
        {
            _tooltipPanel.HideTooltip();
        }

        private void HandleTooltipPanelClicked()
        {
            // If the links service has no link for the stored key, the click does nothing.
            if (_externalLinksService.TryGetExternalLink(_helpLinkKey, out var helpLink))
            {
                _linkHandler.OpenLink(helpLink);
            }
        }

        private void HandleUICameraOnHover(GameObject go, bool state)
        {
            // Only the hover-exit event hides the tooltip; hover-enter does nothing here.
            if (!state)
            {
                HideTooltip();
            }
        }
    }
}
