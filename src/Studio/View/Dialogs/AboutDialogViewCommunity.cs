/*
 * Shows an about popup with a version label and text links, and turns each recognised placeholder
 * link into its own event. The constructor binds the attributed element references and wires the
 * button to OpenLink. It gives every Label under Content a link cursor and a LinkClickManipulator
 * that reports clicks back to this view as the ILinkHandler. Setting Data rewrites the version
 * text and toggles the early-access style class.
 */
using System;
using Studio.UI;
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using Studio.UI.Utility;
using Studio.View.Data;
using Studio.View.Manipulators;
using Studio.View.Overlay;
using UnityEngine.UIElements;
using Zenject;
namespace Studio.View.Dialogs
{
    public class AboutDialogViewCommunity : PopupView, IAboutDialogViewCommunity, IAboutDialogView, IView, IDataViewComponent<IAboutDialogView.InitializationData>, ILinkHandler
    {
        public new class Factory : PlaceholderFactory<IAboutDialogViewCommunity>
        {
        }

        public const string EarlyAccessUSSClass = "about-dialog--early-access";

        public const string PlaceholderLinkLDraw = "#LDraw";

        public const string PlaceholderLinkPovRay = "#POVRay";

        public const string PlaceholderLinkEyesight = "#Eyesight";

        public const string PlaceholderLinkTos = "#TOS";

        private IAboutDialogView.InitializationData _data;

        [VisualElementReference]
        public Label VersionLabel { get; private set; }

        [VisualElementReference]
        public Button LDrawButton { get; private set; }

        [VisualElementReference]
        public VisualElement Content { get; private set; }

        public event Action LDrawLinkClicked;

        public event Action PovRayLinkClicked;

        public event Action EyesightLinkClicked;

        public event Action TermsOfServiceLinkClicked;

        /// <summary>
        /// The setter relies on the constructor having bound VersionLabel. Version "1.2" shows as
        /// "Version 1.2". The class string here has the same value as EarlyAccessUSSClass:
        /// IsEarlyAccess true adds it and false removes it.
        /// </summary>
        public IAboutDialogView.InitializationData Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                VersionLabel.text = "Version " + value.Version;
                base.VisualElement.EnableInClassList("about-dialog--early-access", value.IsEarlyAccess);
            }
        }

        public AboutDialogViewCommunity(IViewRoot viewRoot, IOverlayShadowRoot shadowRoot, ICursorHandler<CursorState> cursorHandler)
            : base(viewRoot, shadowRoot)
        {
            VisualElementUtility.GetVisualElementReferences(this, base.VisualElement);
            LDrawButton.clicked += delegate
            {
                OpenLink("#LDraw");
            };
            // Labels are collected once, at construction, so a Label added to Content later gets
            // neither the link cursor nor click handling.
            foreach (Label item in Content.Query<Label>().ToList())
            {
                item.AddManipulator(new StudioCursorManipulator(cursorHandler, CursorState.Link));
                item.AddManipulator(new LinkClickManipulator(this));
            }
        }

        /// <summary>
        /// Maps a placeholder link string to its event. An event with no subscribers is null, so
        /// the call does nothing. Any other string throws, so every link written into the dialog's
        /// text must be one of the four placeholder constants.
        /// </summary>
        public void OpenLink(string link)
        {
            Action action = null;
            switch (link)
            {
                case "#LDraw":
                    action = this.LDrawLinkClicked;
                    break;
                case "#POVRay":
                    action = this.PovRayLinkClicked;
                    break;
                case "#Eyesight":
                    action = this.EyesightLinkClicked;
                    break;
                case "#TOS":
                    action = this.TermsOfServiceLinkClicked;
                    break;
                default:
                    throw new Exception("Unrecognized link: " + link);
            }
            action?.Invoke();
        }
    }
}
