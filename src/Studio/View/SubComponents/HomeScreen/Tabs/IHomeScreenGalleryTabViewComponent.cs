/*
 * Gallery tab view. Its category, visibility, sort, published and search filters are observable
 * values a presenter can watch. Matching models fill a virtual list. The loading flag, total
 * count, visibility-filter toggle and the load-more and reset events pair the view with whatever
 * fetches the models.
 */
using System;

using Studio.Common.Observables;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Items;
using Studio.View.Utility;

namespace Studio.View.SubComponents.HomeScreen.Tabs
{
  public interface IHomeScreenGalleryTabViewComponent
  {
    string[] GalleryActivities { set; get; }
    string[] MainCategories { set; get; }
    IObservableValue<string> SelectedCategoryNameFilter { get; }
    IObservableEnumSelection SelectedVisibilityFilter { get; }
    IObservableEnumSelection SelectedSortType { get; }
    IObservableEnumSelection SelectedSortOrder { get; }
    IObservableEnumSelection SelectedPublishedFilter { get; }
    IObservableValue<string> SearchText { get; }
    IVirtualListViewComponent<IGalleryItemViewComponent> GalleryItems { get; }
    /// <summary>
    /// Nullable, so the count can be set to no value at all.
    /// </summary>
    int? TotalModelCount { get; set; }
    bool IsLoadingModels { get; set; }
    bool ShowVisibilityFilter { get; set; }
    
    event Action ResetFiltersRequested;
    event Action LoadMoreModelsRequested;
  }
}
