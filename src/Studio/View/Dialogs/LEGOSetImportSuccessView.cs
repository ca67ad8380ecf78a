/*
 * Shows the popup that confirms a set import. Attribute-marked properties are bound to named child
 * elements, and a list component fills InstructionListContainer with image slides. The container
 * is hidden whenever that list is empty. IsLoading shows or hides a loading container, and the
 * okay button calls the base class's OnClickClose.
 */
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Utility;
using Studio.View.Overlay;
using UnityEngine.UIElements;

namespace Studio.View.Dialogs
{
    public class LEGOSetImportSuccessView : PopupView, ILEGOSetImportSuccessView
    {
        IListViewComponent<ImageSlideData, IImageSlideViewComponent> ILEGOSetImportSuccessView.InstructionLinkList => InstructionLinkList;
        
        /// <summary>
        /// Properties marked with this attribute are filled from the element tree by
        /// GetVisualElementReferences in the constructor.
        /// </summary>
        [VisualElementReference]
        public VisualElement InstructionListContainer { get; private set; }

        [VisualElementReference]
        public Button OkayButton { get; private set; }

        [VisualElementReference]
        public VisualElement InstructionLoadingContainer { get; private set; }

        public ListViewComponent<ImageSlideData, IImageSlideViewComponent, ImageSlideViewComponent> InstructionLinkList { get; }

        public bool IsLoading
        {
            get => InstructionLoadingContainer.style.display.value == DisplayStyle.Flex;
            set => InstructionLoadingContainer.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
        }

        public LEGOSetImportSuccessView(
            IViewRoot viewRoot,
            IOverlayShadowRoot shadowRoot,
            ImageSlideViewComponent.Factory imageSlideViewComponentFactory
        ) : base(viewRoot, shadowRoot)
        {
            // Must run first, because the list below is built on InstructionListContainer.
            VisualElementUtility.GetVisualElementReferences(this, VisualElement);
            
            InstructionLinkList = new ListViewComponent<ImageSlideData, IImageSlideViewComponent, ImageSlideViewComponent>(
                InstructionListContainer,
                imageSlideViewComponentFactory);
            // Subscribing before ClearItems lets any ListChanged that the clear raises hide the
            // empty container.
            InstructionLinkList.ListChanged += HandleInstructionLinkListChanged;
            
            OkayButton.clicked += OnClickClose;
            
            InstructionLinkList.ClearItems();
            IsLoading = false;
        }

        private void HandleInstructionLinkListChanged()
        {
            // Example: a count of 0 sets the container to None, and any other count sets it to
            // Flex.
            InstructionListContainer.style.display = (InstructionLinkList.Count == 0) ? DisplayStyle.None : DisplayStyle.Flex;
        }
        
    }
}
