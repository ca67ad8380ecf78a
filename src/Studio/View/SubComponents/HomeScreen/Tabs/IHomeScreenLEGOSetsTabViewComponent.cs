/*
 * LEGO sets tab view. Its category, sort, complete and search filters are observable values, and
 * results fill a virtual list. Flags for loading, missing login and the refresh button shape what
 * the tab shows. Events ask for more results, a filter reset, sign-in or a refresh.
 */
using System;

using Studio.Common.Observables;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Items;
using Studio.View.Utility;

namespace Studio.View.SubComponents.HomeScreen.Tabs
{
  public interface IHomeScreenLEGOSetsTabViewComponent
  {
    string[] MainCategories { set; get; }
    string[] ExtraCategories { set; get; }
    IObservableValue<string> SelectedCategoryFilter { get; }
    IObservableEnumSelection SelectedSortType { get; }
    IObservableEnumSelection SelectedSortOrder { get; }
    IObservableValue<bool> SelectedCompleteFilter { get; }
    IObservableValue<string> SearchText { get; }
    IVirtualListViewComponent<ILEGOSetItemViewComponent> LEGOSetItems { get; }
    int? TotalResultCount { get; set; }
    bool IsLoadingResults { get; set; }
    bool IsMissingLogin { get; set; }
    bool ShowRefreshButton { get; set; }
    
    event Action LoadMoreResultsRequested;
    event Action ResetFiltersRequested;
    event Action SignInRequested;
    event Action RefreshRequested;  
  }
}
