/*
 * My Studio tab view, exposing only a virtual list of My Studio items.
 */
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Items;

namespace Studio.View.SubComponents.HomeScreen.Tabs
{
  public interface IHomeScreenMyStudioTabViewComponent
  {
    IVirtualListViewComponent<IMyStudioItemViewComponent> MyStudioItems { get; }
  }
}
