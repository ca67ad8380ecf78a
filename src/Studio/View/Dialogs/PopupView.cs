/*
 * Base popup for the dialogs: it opens an overlay shadow when built, disposes it on Close, blocks
 * events to everything below, and looks up the title label and close button by name at
 * construction and on each view reload. Clicking the close button calls the virtual OnClickClose,
 * which subclasses override to report a cancel before closing.
 */
using Studio.UI;
using Studio.UI.Utility;
using Studio.View.Overlay;
using Studio.View.Utility;
using UnityEngine.UIElements;

namespace Studio.View.Dialogs
{
    public class PopupView : StudioViewBase
    {
        public const string CloseButtonName = "CloseButton";
        public const string TitleLabelName = "TitleLabel";

        private const string k_PopupDialogTag = "PopUpDialog";

        public Button CloseButton { get; private set; }
        public Label TitleLabel { get; private set; }

        private IOverlayShadow _overlayShadow;

        public PopupView(IViewRoot viewRoot, IOverlayShadowRoot shadowRoot) : base(viewRoot)
        {
            _overlayShadow = shadowRoot.Create(10000, k_PopupDialogTag, false);

            SetupUI();
        }

        protected override void HandleViewReloaded()
        {
            base.HandleViewReloaded();

            SetupUI();
        }

        private void SetupUI()
        {
            TitleLabel = VisualElement.Q<Label>(TitleLabelName);
            CloseButton = VisualElement.Q<Button>(CloseButtonName);
            // The close button may be absent; then no close handler is attached.
            if (CloseButton != null)
            {
                CloseButton.clicked += OnClickClose;
            }
        }

        public override void Close()
        {
            base.Close();

            _overlayShadow?.Dispose();
            // Nulling the shadow makes a second Close skip disposal.
            _overlayShadow = null;
        }

        protected override bool ShouldBlockAllEventsToBelow => true;

        protected virtual void OnClickClose()
        {
            Close();
        }
    }
}
