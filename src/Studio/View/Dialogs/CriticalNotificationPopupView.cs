/*
 * Displays a critical notice popup with a title, an optional media image and a loading spinner
 * while it is pending, formatted body content, a learn-more link, an optional dismiss toggle, and
 * confirm and update buttons. Assigning Data rebuilds all visible state through UpdateUI, which
 * the constructor also calls once. Button clicks are forwarded as plain events. The dismiss toggle
 * is kept in step with the DismissValue observable in both directions. The image height is
 * recomputed on every layout change of the image element, so its aspect ratio follows the popup's
 * width.
 */
using System;
using Studio.UI;
using Studio.UI.Utility;
using Studio.Common.Observables;
using UnityEngine.UIElements;
using Studio.UI.Controls;
using Studio.UI.Components;
using Studio.View.Overlay;
using Studio.UI.Handler;
using Studio.View.Data;
using Studio.View.Manipulators;

namespace Studio.View.Dialogs
{
    public class CriticalNotificationPopupView : PopupView, ICriticalNotificationPopupView
    {
        private ICriticalNotificationPopupView.InitializationData _data;

        [VisualElementReference]
        public VisualElement MediaImage { get; private set; }
        [VisualElementReference]
        public LoadingSpinner LoadingSpinner { get; private set; }
        [VisualElementReference]
        public VisualElement ContentContainer { get; private set; }
        [VisualElementReference]
        public Button LearnMoreLink { get; private set; }
        [VisualElementReference]
        public Toggle DismissToggle { get; private set; }
        [VisualElementReference]
        public Button ConfirmButton { get; private set; }
        [VisualElementReference]
        public Button UpdateButton { get; private set; }
        [VisualElementReference]
        public VisualElement ShadowElement { get; private set; }
        [VisualElementReference]
        public ScrollView ScrollView { get; private set; }

        public ICriticalNotificationPopupView.InitializationData Data
        {
            get => _data;
            set 
            {
                _data = value;
                UpdateUI();
            }
        }
        public IWebContentViewComponent ContentView { get; }
        public IObservableValue<bool> DismissValue { get; }

        public event Action ConfirmButtonClicked;
        public event Action UpdateButtonClicked;
        public event Action LearnMoreLinkClicked;

        public CriticalNotificationPopupView(IViewRoot viewRoot, IOverlayShadowRoot shadowRoot, IScrollSettings scrollSettings,
            IHTMLToVisualElementFormatter formatter, ICursorHandler<CursorState> cursorHandler) : base(viewRoot, shadowRoot)
        {
            this.GetVisualElementReferences(VisualElement);

            // Body content goes through the formatter into ContentContainer. This view never fills
            // it from Data, so callers must use ContentView.
            ContentView = new WebContentViewComponent(ContentContainer, formatter);
            // Starts unchecked. The two handlers below keep the toggle and the observable equal,
            // whichever side changes.
            DismissValue = new ObservableValue<bool>(false);

            ConfirmButton.clicked += HandleConfirmButtonClicked;
            UpdateButton.clicked += HandleUpdateButtonClicked;
            LearnMoreLink.clicked += HandleLearnMoreLinkClicked;
            DismissToggle.RegisterValueChangedCallback(HandleDismissToggleChanged);
            DismissValue.ValueChanged += HandleDismissValueChanged;
            // Layout width is only known after a layout pass, so the height is recalculated each
            // time the element's geometry changes.
            MediaImage.RegisterCallback<GeometryChangedEvent>(HandleMediaImageGeometryChanged);
            LearnMoreLink.AddManipulator(new StudioCursorManipulator(cursorHandler, CursorState.Link, false));

            // The wheel scroll step comes from the shared scroll settings.
            ScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;

            UpdateUI();
        }

        private void UpdateUI()
        {
            TitleLabel.text = Data.Title;
            LearnMoreLink.text = Data.LearnMoreText;
            // Display None removes the element from layout rather than just hiding it, so the
            // remaining controls close the gap.
            DismissToggle.style.display = Data.ShowDismissToggle ? DisplayStyle.Flex : DisplayStyle.None;
            DismissToggle.text = Data.DismissText;
            ConfirmButton.text = Data.ConfirmText;
            // When an update button is shown it becomes the main action and confirm is styled as
            // secondary; otherwise confirm keeps the primary style.
            ConfirmButton.EnableInClassList("button--primary", !Data.ShowUpdateButton);
            ConfirmButton.EnableInClassList("button--secondary", Data.ShowUpdateButton);
            UpdateButton.style.display = Data.ShowUpdateButton ? DisplayStyle.Flex : DisplayStyle.None;
            UpdateButton.text = Data.UpdateText;
            MediaImage.style.backgroundImage = Data.Image;
            // Relies on Image's bool conversion, so a missing image takes the element out of
            // layout entirely.
            MediaImage.style.display = Data.Image ? DisplayStyle.Flex : DisplayStyle.None;
            // The spinner shows only while an image is expected but not yet supplied, for example
            // HasImage true and Image null. A later Data assignment that carries the image hides
            // the spinner and shows the image.
            LoadingSpinner.style.display = Data.HasImage && !Data.Image ? DisplayStyle.Flex : DisplayStyle.None;
            // Displayed only when HasMoreNotifications is set.
            ShadowElement.style.display = Data.HasMoreNotifications ? DisplayStyle.Flex: DisplayStyle.None;
            UpdateImageSize();
        }

        private void UpdateImageSize()
        {
            // Without an image there is nothing to size, and the division below would have no
            // texture to read.
            if (Data.Image == null)
            {
                return;
            }

            // Keeps the texture's aspect ratio at the element's current width. For example, a
            // 400-wide element showing an 800×600 image gets a height of 400*600/800 = 300.
            MediaImage.style.height = (MediaImage.layout.width * Data.Image.height) / Data.Image.width;
        }

        private void HandleConfirmButtonClicked()
        {
            ConfirmButtonClicked?.Invoke();
        }

        private void HandleUpdateButtonClicked()
        {
            UpdateButtonClicked?.Invoke();
        }

        private void HandleLearnMoreLinkClicked()
        {
            LearnMoreLinkClicked?.Invoke();
        }

        private void HandleDismissToggleChanged(ChangeEvent<bool> evt)
        {
            DismissValue.Value = evt.newValue;
        }

        /// <summary>
        /// Writing the toggle from the observable means code that sets DismissValue sees the change
        /// in the UI.
        /// </summary>
        private void HandleDismissValueChanged(bool x, bool newValue)
        {
            DismissToggle.value = newValue;
        }

        private void HandleMediaImageGeometryChanged(GeometryChangedEvent evt)
        {
            UpdateImageSize();
        }
    }
}
