/*
 * My Likes tab view, exposing only a virtual list of gallery items.
 */
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Items;

namespace Studio.View.SubComponents.HomeScreen.Tabs
{
  public interface IHomeScreenMyLikesTabViewComponent
  {
    IVirtualListViewComponent<IGalleryItemViewComponent> GalleryItems { get; }
  }
}
