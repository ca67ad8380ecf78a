/*
 * Shows an about dialog with a version line and a block of labels that act as license links. Each
 * label under Content gets a link cursor and a click manipulator that reports back to this view's
 * OpenLink. OpenLink turns a placeholder key into a URL and passes it to the injected link
 * handler. The version text is rewritten whenever Data is assigned.
 */
using System;
using System.Linq;
using Studio.UI;
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using Studio.UI.Utility;
using UnityEngine.UIElements;
using Studio.View.Data;
using Studio.View.Manipulators;
using Studio.View.Overlay;
using Zenject;

namespace Studio.View.Dialogs
{
    public class AboutDialogViewPartner : PopupView, ILinkHandler, IAboutDialogView
    {
        private readonly ILinkHandler _linkHandler;
        [VisualElementReference]
        public Label VersionLabel { get; private set; }
        [VisualElementReference]
        public VisualElement Content { get; private set; }

        /// <summary>
        /// Placeholder keys carried by the labels' link markup; OpenLink maps each one to a URL.
        /// </summary>
        private const string PlaceholderLinkPovRay = "#POVRay";
        private const string PlaceholderLinkEyesight = "#Eyesight";
        private const string PlaceholderLinkI18N = "#I18N";
        private const string PlaceholderLinkCycles = "#Cycles";
        private const string PlaceholderLinkSharpPDF = "#SharpPDF";

        private IAboutDialogView.InitializationData _data;

        public IAboutDialogView.InitializationData Data
        {
            get { return _data; }
            set
            {
                _data = value;
                // Only Version is rendered here; the rest of the data is just stored.
                VersionLabel.text = $"Version {value.Version}";
            }
        }

        public AboutDialogViewPartner(IViewRoot viewRoot, IOverlayShadowRoot shadowRoot,
            ILinkHandler linkHandler, ICursorHandler<CursorState> cursorHandler) : base(viewRoot, shadowRoot)
        {
            // Resolves the [VisualElementReference] properties from the view tree. Content is
            // queried on the next lines, so this call has to come first.
            this.GetVisualElementReferences(VisualElement);

            _linkHandler = linkHandler;
            
            // ToList takes a snapshot of every Label under Content, so each one gets the link
            // cursor and click handling even if it holds no link.
            foreach (var label in Content.Query<Label>().ToList())
            {
                // setup cursor
                label.AddManipulator(new StudioCursorManipulator(cursorHandler, CursorState.Link, true));

                // setup link click handle
                label.AddManipulator(new LinkClickManipulator(this));
            }
        }

        /// <summary>
        /// The labels' LinkClickManipulator is given this view, not the injected handler, so
        /// placeholder keys are resolved here before the real handler sees them.
        /// </summary>
        public void OpenLink(string link)
        {
            // Any key other than the five placeholders throws ArgumentOutOfRangeException, so new
            // link markup needs a matching case here. Two of the keys map to the same URL.
            var url = link switch
            {
                PlaceholderLinkI18N => "https://www.gnu.org/licenses/old-licenses/gpl-2.0.en.html",
                PlaceholderLinkCycles => "https://www.apache.org/licenses/LICENSE-2.0",
                PlaceholderLinkSharpPDF => "https://opensource.org/license/mit",
                PlaceholderLinkPovRay => "https://www.gnu.org/licenses/old-licenses/gpl-2.0.en.html",
                PlaceholderLinkEyesight => "https://www.help-portal.example/help.asp?helpID=2079",
                _ => throw new ArgumentOutOfRangeException()
            };
            
            _linkHandler.OpenLink(url);
        }

        public class Factory : PlaceholderFactory<IAboutDialogView>
        {
        }
    }
}
