/*
 * Runs the home-screen LEGO sets tab. View controls write their choices into the search
 * preferences, and preference changes or login changes trigger Refresh. Refresh clears the paged
 * list and re-queries the current category through RequestModels, which PagedModelHandler calls
 * page by page. On first activation the categories load asynchronously before any Refresh happens,
 * and _hasLoaded stops events from refreshing before then. Each Refresh makes a new cancellation
 * token source, which the item presenters it creates share. Activate and Deactivate must be called
 * in pairs, because together they add and remove the preference and signal subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Preferences;
using Studio.Application.Services.Backend;
using Studio.Application.Services.LEGOSetImport;
using Studio.Application.Services.LEGOSetImport.Categories;
using Studio.Application.Signals;
using Studio.Common.Observables;
using Studio.DataModel.BackendData;
using Studio.Presentation.Services;
using Studio.Presentation.UI.Configuration;
using Studio.Presentation.Utility;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Items;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
    public class HomeScreenLEGOSetsTabPresenter : IHomeScreenLEGOSetsTabPresenter, ITabListener
    {
        /// <summary>
        /// Number of sets the paged handler asks for in each page request.
        /// </summary>
        public const int PageSize = 100;

        // ReSharper disable MemberCanBePrivate.Global
        // ReSharper disable UnusedAutoPropertyAccessor.Local
        private ILEGOSetCategory CurrentCategory
        {
            get => _currentCategory;
            set
            {
                // Stops the view from being updated again when the same category is assigned
                // twice.
                if (_currentCategory == value)
                {
                    return;
                }

                _currentCategory = value;
                // The refresh button only appears for categories that need a login. A null
                // category hides it.
                _viewComponent.ShowRefreshButton = _currentCategory?.RequiresLogin ?? false;
            }
        }

        // ReSharper restore UnusedAutoPropertyAccessor.Local
        // ReSharper restore MemberCanBePrivate.Global

        #region Properties, Instance Variables & Constructor

        private Dictionary<string, ILEGOSetCategory> _categoriesByName;

        // dependencies
        private readonly IHomeScreenPresenter _homeScreenPresenter;
        private readonly IHomeScreenLEGOSetsTabViewComponent _viewComponent;
        private readonly IWebCache<Texture2D> _textureCache;
        private readonly ILEGOSetListService _setListService;
        private readonly ILEGOSetInfoService _setInfoService;
        private readonly ILEGOSetSearchPreferences _searchPreferences;
        private readonly IBffLoginDialogService _loginDialogService;
        private readonly IBffAccessTokenService _tokenService;
        private readonly SignalBus _signalBus;

        // managed resources
        private CancellationTokenSource _currentRequestCancellationTokenSource;

        // controller factories
        private readonly ILEGOSetItemPresenter.Factory _itemControllerFactory;

        // components
        private readonly PagedModelHandler<LEGOSetInfo, ILEGOSetItemViewComponent, ILEGOSetItemPresenter> _modelHandler;
        /// <summary>
        /// Hash of the five search preferences as of the last completed Refresh, used to decide
        /// whether the saved scroll position still applies. It starts at 0.
        /// </summary>
        private int _savedSearchParamHash;

        // properties
        private bool _hasLoaded;
        private ILEGOSetCategory _currentCategory;

        public HomeScreenLEGOSetsTabPresenter(IHomeScreenPresenter homeScreenPresenter,
            IHomeScreenLEGOSetsTabViewComponent viewComponent,
            IWebCache<Texture2D> textureCache,
            ILEGOSetListService setListService,
            ILEGOSetInfoService setInfoService,
            ILEGOSetSearchPreferences searchPreferences,
            IBffLoginDialogService loginDialogService,
            IBffAccessTokenService tokenService,
            ILEGOSetItemPresenter.Factory itemControllerFactory,
            SignalBus signalBus)
        {
            _homeScreenPresenter = homeScreenPresenter;
            _viewComponent = viewComponent;
            _textureCache = textureCache;
            _setListService = setListService;
            _setInfoService = setInfoService;
            _searchPreferences = searchPreferences;
            _loginDialogService = loginDialogService;
            _tokenService = tokenService;
            _itemControllerFactory = itemControllerFactory;
            _signalBus = signalBus;

            // Wires the paged list: CreateItemController builds items, the loading flag and total
            // count go to the view, a selected item opens its details page, RequestModels fetches
            // pages of PageSize sets, and models are keyed by SetNumber.
            _modelHandler = new PagedModelHandler<LEGOSetInfo, ILEGOSetItemViewComponent, ILEGOSetItemPresenter>(
                CreateItemController,
                viewComponent.LEGOSetItems,
                val => _viewComponent.IsLoadingResults = val,
                model => _homeScreenPresenter.GoToLEGOSetDetails(model),
                val => _viewComponent.TotalResultCount = val,
                RequestModels,
                model => model.SetNumber,
                PageSize, 1, 1);

            // These view subscriptions are made once and stay attached across Activate/Deactivate
            // cycles, unlike the preference and signal subscriptions.
            viewComponent.SelectedCategoryFilter.ValueChanged += HandleSelectedCategoryFilterOnValueChanged;
            viewComponent.SelectedSortType.ValueChanged += HandleSelectedSortTypeOnValueChanged;
            viewComponent.SelectedSortOrder.ValueChanged += HandleSelectedSortOrderOnValueChanged;
            viewComponent.SelectedCompleteFilter.ValueChanged += HandleSelectedCompleteFilterOnValueChanged;
            viewComponent.SearchText.ValueChanged += HandleSelectedSearchTextChanged;
            viewComponent.LoadMoreResultsRequested += HandleViewComponentLoadMoreModelsRequested;
            viewComponent.ResetFiltersRequested += HandleViewComponentResetFiltersRequested;
            viewComponent.SignInRequested += HandleViewComponentSignInRequested;
            viewComponent.RefreshRequested += HandleViewComponentRefreshRequested;
        }

        #endregion

        #region Public Methods

        public void Activate()
        {
            // Pushes the saved preferences into the controls. It does this before subscribing to
            // FiltersChanged, so any preference writes echoed back through the ValueChanged
            // handlers cannot start a Refresh.
            _viewComponent.SelectedCategoryFilter.Value = _searchPreferences.CategoryFilter.Value;
            _viewComponent.SelectedSortType.ConfigureSelectionFromPreference(_searchPreferences.SortType,
                LEGOSetEnumConfiguration.LEGOSetSortTypeOrder,
                LEGOSetEnumConfiguration.ToDisplayName);
            _viewComponent.SelectedSortOrder.ConfigureSelectionFromPreference(_searchPreferences.SortOrder,
                GalleryEnumConfiguration.SortOrderOrder,
                GalleryEnumConfiguration.ToDisplayName);
            _viewComponent.SelectedCompleteFilter.Value = _searchPreferences.CompleteSetFilter.Value;
            _viewComponent.SearchText.Value = _searchPreferences.SearchText.Value;

            _searchPreferences.FiltersChanged += HandleGalleryPreferencesFiltersChanged;

            _signalBus.Subscribe<LoginStateChangedSignal>(HandleLoginStateChangedSignal);

            // On first activation the category map is still null. LoadCategoriesAsync calls
            // Refresh when it finishes. Later activations refresh at once and try to keep the
            // saved position.
            if (_categoriesByName == null)
            {
                // async Deferred Activation
                LoadCategoriesAsync().Forget();
            }
            else
            {
                Refresh(true);
            }
        }

        public void Deactivate()
        {
            _searchPreferences.FiltersChanged -= HandleGalleryPreferencesFiltersChanged;

            _signalBus.Unsubscribe<LoginStateChangedSignal>(HandleLoginStateChangedSignal);

            // Stops the paged handler and cancels pending per-item info requests. The token source
            // is disposed by the next Refresh, not here.
            _modelHandler.Deactivate();

            _currentRequestCancellationTokenSource?.Cancel();
        }

        #endregion

        #region Private Methods

        private ILEGOSetItemPresenter CreateItemController(LEGOSetInfo setInfo)
        {
            var presenter = _itemControllerFactory.Create(setInfo, _textureCache);

            // Uses the token source from the latest Refresh, so a later Refresh or Deactivate
            // cancels this item's info loading. A Refresh must therefore have run before any item
            // is created.
            presenter.UpdateInfo(_currentRequestCancellationTokenSource.Token).Forget();

            return presenter;
        }

        // Refreshes the entire model and recreates the "first page" of items.
        private void Refresh(bool loadSavedPosition)
        {
            // Cancels the previous refresh's item requests before disposing that source, then
            // creates a fresh source for the items this refresh will create.
            _currentRequestCancellationTokenSource?.Cancel();
            _currentRequestCancellationTokenSource?.Dispose();
            _currentRequestCancellationTokenSource = new CancellationTokenSource();

            // From here on, preference and login events cause refreshes. The flag is set even if
            // the category lookup below fails.
            _hasLoaded = true;

            // clear out the current models
            _modelHandler.Clear();

            // invalidate scroll position if the search params are different
            var newSearchParamHash = HashCode.Combine(
                _searchPreferences.SortType.Value,
                _searchPreferences.SortOrder.Value,
                _searchPreferences.CompleteSetFilter.Value,
                _searchPreferences.CategoryFilter.Value,
                _searchPreferences.SearchText.Value);
            if (newSearchParamHash != _savedSearchParamHash)
            {
                loadSavedPosition = false;
            }

            // An unknown category name logs an error, clears CurrentCategory and returns, leaving
            // the list empty. The saved hash is not updated in this case.
            if (_categoriesByName.TryGetValue(_searchPreferences.CategoryFilter.Value, out var cat))
            {
                CurrentCategory = cat;
            }
            else
            {
                Debug.LogError("Category not found: " + _searchPreferences.CategoryFilter.Value);
                CurrentCategory = null;
                return;
            }

            bool requiresLogin = CurrentCategory.RequiresLogin;
            // Shows the sign-in prompt only when the category needs a login and no token is
            // present. The handler still refreshes either way.
            _viewComponent.IsMissingLogin = requiresLogin && !_tokenService.IsLoggedIn;

            _modelHandler.Refresh(loadSavedPosition);
            // Stored only after a successful refresh, so the next comparison is against what was
            // actually shown.
            _savedSearchParamHash = newSearchParamHash;
        }

        /// <summary>
        /// Returns default, with no pages, while there is no valid category. The category itself
        /// runs the query, which is why param has no category field.
        /// </summary>
        private async UniTask<ModelResult<LEGOSetInfo>> RequestModels(List<int> pages, int pageSize)
        {
            if (CurrentCategory == null)
            {
                return default;
            }

            var res = new ModelResult<LEGOSetInfo>
            {
                ModelPages = new Dictionary<int, LEGOSetInfo[]>(),
            };

            var param = new LEGOSetQueryParameters
            {
                SortType = _searchPreferences.SortType.Value,
                SortOrder = _searchPreferences.SortOrder.Value,
                CompleteFilter = _searchPreferences.CompleteSetFilter.Value,
                TextFilter = _searchPreferences.SearchText.Value,
            };

            bool setTotalCount = false;
            // Pages are fetched one after another, each awaited in turn. For pages [2, 3] with
            // pageSize 100 there are two GetSetsAsync calls, and TotalCount comes from page 2's
            // response. The pages list must hold distinct numbers, because Dictionary.Add throws
            // on a repeated key.
            foreach (var page in pages)
            {
                var setList = await CurrentCategory.GetSetsAsync(page, pageSize, param);
                if (!setTotalCount)
                {
                    res.TotalCount = setList.TotalResults;
                    setTotalCount = true;
                }

                // A null Results becomes an empty array, so the page is still recorded.
                res.ModelPages.Add(page, setList.Results?.ToArray() ?? Array.Empty<LEGOSetInfo>());
            }

            return res;
        }

        private async UniTaskVoid LoadCategoriesAsync()
        {
            // Shows the loading state while waiting for the set list service to finish
            // initializing.
            _viewComponent.IsLoadingResults = true;

            await _setListService.WaitUntilInitializedAsync();

            // create category-name mappings
            _categoriesByName = new Dictionary<string, ILEGOSetCategory>();

            // The four fixed categories fill the main list in this order. Every theme category
            // goes into the extra list.
            var mainCategoryNames = new List<string>();
            var extraCategoryNames = new List<string>();

            AddCategory(_setListService.AllSetsCategory, mainCategoryNames);
            AddCategory(_setListService.PopularCategory, mainCategoryNames);
            AddCategory(_setListService.WantedListCategory, mainCategoryNames);
            AddCategory(_setListService.MyCollectionCategory, mainCategoryNames);

            foreach (var category in _setListService.ThemeCategories)
            {
                AddCategory(category, extraCategoryNames);
            }

            _viewComponent.MainCategories = mainCategoryNames.ToArray();
            _viewComponent.ExtraCategories = extraCategoryNames.ToArray();

            string selectedCategoryName = _searchPreferences.CategoryFilter.Value;
            // An empty or unknown saved category falls back to All Sets. SetValueWithoutNotify
            // updates the preference without raising a change notification. Setting the view
            // control then echoes the same name back through its change handler.
            if (string.IsNullOrEmpty(selectedCategoryName) || !_categoriesByName.ContainsKey(selectedCategoryName))
            {
                _searchPreferences.CategoryFilter.SetValueWithoutNotify(_setListService.AllSetsCategory.Name);
                _viewComponent.SelectedCategoryFilter.Value = _setListService.AllSetsCategory.Name;
            }

            // The first Refresh of this presenter's life, which sets _hasLoaded.
            Refresh(true);
        }

        private void AddCategory(ILEGOSetCategory category, List<string> nameList)
        {
            string categoryName = category.Name;
            // Category names must be unique, since Dictionary.Add throws on a duplicate.
            _categoriesByName.Add(categoryName, category);
            nameList.Add(categoryName);
        }

        #endregion
        #region View Component Events

        private void HandleViewComponentLoadMoreModelsRequested()
        {
            _modelHandler.FetchMoreModels();
        }

        private void HandleViewComponentResetFiltersRequested()
        {
            // Deactivating first detaches FiltersChanged, so the two preference writes below don't
            // each start a Refresh. Sort type, sort order and search text are kept.
            Deactivate();

            _searchPreferences.CompleteSetFilter.Value = _searchPreferences.CompleteSetFilter.DefaultValue;

            _searchPreferences.CategoryFilter.Value = _setListService.AllSetsCategory.Name;

            // Re-applies the reset preferences to the controls and refreshes. If the values
            // changed, the hash differs and the saved position is dropped.
            Activate();
        }

        private void HandleViewComponentSignInRequested()
        {
            _loginDialogService.LoginInteractively(loginSuccessCallback: null, loginCancelCallback: null);
        }

        private void HandleViewComponentRefreshRequested()
        {
            // Does nothing unless the current category needs a login, which matches when the
            // refresh button is shown.
            if (_currentCategory is not {RequiresLogin: true})
            {
                return;
            }

            // refresh but don't try to carry over saved position
            Refresh(false);
        }

        #endregion
        #region Control Events

        private void HandleSelectedSortOrderOnValueChanged(int old, int newValue)
        {
            // Turns the dropdown index into an enum value using the same order array that Activate
            // used to configure the control. The index must lie within that array.
            _searchPreferences.SortOrder.Value = GalleryEnumConfiguration.SortOrderOrder[newValue];
        }

        private void HandleSelectedSortTypeOnValueChanged(int old, int newValue)
        {
            // Maps the index through LEGOSetSortTypeOrder, the order Activate configured the
            // control with.
            _searchPreferences.SortType.Value = LEGOSetEnumConfiguration.LEGOSetSortTypeOrder[newValue];
        }

        private void HandleSelectedCompleteFilterOnValueChanged(bool old, bool newValue)
        {
            _searchPreferences.CompleteSetFilter.Value = newValue;
        }

        private void HandleSelectedCategoryFilterOnValueChanged(string old, string newValue)
        {
            _searchPreferences.CategoryFilter.Value = newValue;
        }

        private void HandleSelectedSearchTextChanged(string oldValue, string newValue)
        {
            _searchPreferences.SearchText.Value = newValue;
        }

        private void HandleGalleryPreferencesFiltersChanged()
        {
            // _hasLoaded stays false until the first Refresh, so changes made while categories are
            // still loading are ignored. That Refresh then reads the current preferences anyway.
            if (!_hasLoaded)
            {
                // async load hasn't finished yet;
                // prevent assigning the pref event before that
                return;
            }

            Refresh(false);
        }

        #endregion

        private void HandleLoginStateChangedSignal(LoginStateChangedSignal signal)
        {
            // Any login change refreshes whatever category is showing, which updates
            // IsMissingLogin and re-fetches login-gated results.
            if (!_hasLoaded)
            {
                return;
            }

            Refresh(false);
        }
    }
}
