/*
 * Combined tab view. A TabView keyed by HomeScreenMyStudioAndMyLikesTab switches between the
 * nested My Likes and My Studio tabs. This component holds the shared filter and sort selections,
 * login and loading state and the total count. Its events cover login, an action on no results,
 * filter reset and loading more.
 */
using System;

using Studio.UI.Components;
using Studio.View.Data;
using Studio.View.Utility;

namespace Studio.View.SubComponents.HomeScreen.Tabs
{
  public interface IHomeScreenMyStudioAndMyLikesTabViewComponent
  {
    IObservableEnumSelection SelectedPublishStatus { get; }
    IObservableEnumSelection SelectedVisibilityFilter { get; }
    IObservableEnumSelection SelectedMyModelsSortType { get; }
    IObservableEnumSelection SelectedSortType { get; }
    IObservableEnumSelection SelectedSortOrder { get; }
    IObservableEnumSelection SelectedPublishedFilter { get; }
    ITabViewComponent<HomeScreenMyStudioAndMyLikesTab> TabView { get; }
    IHomeScreenMyLikesTabViewComponent MyLikesTab { get; }
    IHomeScreenMyStudioTabViewComponent MyStudioTab { get; }
    bool IsLoggedIn { get; set; }
    bool IsLoadingModels { get; set; }
    int? TotalModelCount { get; set; }
    
    event Action LoginButtonPressed;
    event Action NoResultsActionRequested;
    event Action ResetFiltersRequested;
    event Action LoadMoreModelsRequested;
  }
}
