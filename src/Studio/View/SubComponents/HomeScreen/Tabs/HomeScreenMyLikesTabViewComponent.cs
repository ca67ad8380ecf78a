/*
 * Builds the My Likes tab, which shows the user's liked models as a wrapping virtual list of
 * gallery items inside the given scroll view. The list uses the item size and spacing shared on
 * HomeScreenView, and calls CreateListViewItem whenever it needs a new item.
 */
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Items;
using UnityEngine.UIElements;
using Cysharp.Threading.Tasks;
using Studio.UI.Utility;
using Studio.View.Dialogs;

namespace Studio.View.SubComponents.HomeScreen.Tabs
{
    public class HomeScreenMyLikesTabViewComponent: IHomeScreenMyLikesTabViewComponent
    {
        private readonly GalleryItemViewComponent.Factory _galleryItemFactory;

        private bool _isLoading;
        
        public VisualElement RootElement { get; }
        [VisualElementReference] public VisualElement MyLikedModelList { get; private set; }

        IVirtualListViewComponent<IGalleryItemViewComponent> IHomeScreenMyLikesTabViewComponent.GalleryItems => this.GalleryItems;
        public WrappingVirtualListViewComponent<IGalleryItemViewComponent, GalleryItemViewComponent> GalleryItems { get; }
        
        public HomeScreenMyLikesTabViewComponent(
            VisualElement rootElement,
            ScrollView scrollView,
            GalleryItemViewComponent.Factory galleryItemFactory)
        {
            RootElement          = rootElement;
            // Fills MyLikedModelList, which has to be set before the list is built below.
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
            _galleryItemFactory = galleryItemFactory;
            
            GalleryItems = new WrappingVirtualListViewComponent<IGalleryItemViewComponent, GalleryItemViewComponent>(
                scrollView,
                MyLikedModelList,
                HomeScreenView.GalleryItemSizing,
                HomeScreenView.GalleryItemSpacingVector,
                CreateListViewItem);
        }

        private GalleryItemViewComponent CreateListViewItem()
        {
            // Each item is created with the factory's argument left at its default value.
            return _galleryItemFactory.Create(default);
        }
    }
}
