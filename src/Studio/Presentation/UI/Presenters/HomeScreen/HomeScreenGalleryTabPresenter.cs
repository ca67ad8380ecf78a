/*
 * Drives the home screen's gallery tab. It mirrors filter preferences into the view's selectors,
 * turns selector changes into preference writes, and reloads the paged model list when preferences
 * or the search text change. On first Activate it loads the category list from the category
 * service asynchronously; later activations refresh directly. Refresh resolves the selected
 * category and compares a hash of the search parameters with the last one to decide whether the
 * saved scroll position may be restored. It then asks the paged handler to reload, and the handler
 * pulls pages through RequestModels, which queries the current category with the preference
 * values. Activate and Deactivate add and remove the preference and login-signal subscriptions as
 * a pair.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Studio.Application.Mapping;
using Studio.Application.Preferences;
using Studio.Application.Services.Backend;
using Studio.Application.Services.Backend.Gallery;
using Studio.Application.Signals;
using Studio.DataModel.BackendData;
using Studio.Presentation.Services;
using Studio.Presentation.UI.Configuration;
using Studio.Presentation.Utility;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Tabs;
using Zenject;
using SortOrder = Studio.NorveVik.Enums.Gallery.SortOrder;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{

    public class HomeScreenGalleryTabPresenter : IHomeScreenGalleryTabPresenter, ITabListener
    {
        /// <summary>
        /// Null until LoadCategoriesAsync finishes; Activate uses that to choose between loading
        /// categories and refreshing. Keys are category names, matching the values stored in the
        /// category preference.
        /// </summary>
        Dictionary<string, IGalleryCategory> _categoriesByName; 

        readonly IGalleryCategoryService _galleryCategoryService;
        readonly SignalBus _signalBus;
        readonly IHomeScreenGalleryTabViewComponent _viewComponent;
        readonly IHomeScreenGalleryPreferences _galleryPreferences;
        readonly PagedGalleryModelHandler _modelHandler;
        
        /// <summary>
        /// Hash of the search parameters at the last Refresh. A different hash means the list
        /// changed, so the saved scroll position is not restored.
        /// </summary>
        int _savedSearchParamHash;
        IGalleryCategory _currentCategory;

        IGalleryCategory CurrentCategory
        {
            get => _currentCategory;
            set
            {
                if (_currentCategory == value) { return; }
                _currentCategory = value;
            }
        }

        /// <summary>
        /// False until the first Refresh. Search and filter changes are ignored before then,
        /// because Refresh needs the category map that loading builds.
        /// </summary>
        bool _hasLoaded;
        /// <summary>
        /// Names of the activity categories; the visibility filter is hidden while one of these is
        /// selected.
        /// </summary>
        List<string> _activityNames;

        public HomeScreenGalleryTabPresenter(IBffAccessTokenService tokenService, IBffLoginDialogService loginDialogService,
            IGalleryItemPresenter.Factory galleryItemControllerFactory, IGalleryCategoryService galleryCategoryService,
            SignalBus signalBus,
            IGalleryModelService galleryModelService, IHomeScreenGalleryPreferences galleryPreferences,
            IHomeScreenPresenter homeScreenPresenter,
            IHomeScreenGalleryTabViewComponent viewComponent, IWebCache<UnityEngine.Texture2D> textureCache)
        {
            _signalBus = signalBus;
            _galleryPreferences = galleryPreferences;
            _viewComponent = viewComponent;
            _galleryCategoryService = galleryCategoryService;
            // The handler owns paging, item presenters and like status. The lambdas let it report
            // loading state and total count to this view and fetch pages through RequestModels.
            _modelHandler = new PagedGalleryModelHandler(tokenService: tokenService, 
                loginDialogService: loginDialogService,
                galleryItemControllerFactory: galleryItemControllerFactory,
                galleryModelService: galleryModelService,
                listViewComponent: viewComponent.GalleryItems,
                textureCache: textureCache,
                changeLoadingStateAction: val => _viewComponent.IsLoadingModels = val,
                openDetailsAction: homeScreenPresenter.GoToModelDetails, 
                setTotalItemCountAction: val => viewComponent.TotalModelCount = val,
                getModelsFunc: RequestModels);

            // Selector handlers only write preferences; reloading is left to the FiltersChanged
            // handler subscribed in Activate. Search text changes refresh directly.
            viewComponent.SelectedCategoryNameFilter.ValueChanged += HandleSelectedCategoryNameFilterOnValueChanged;
            viewComponent.SelectedVisibilityFilter.ValueChanged += HandleSelectedVisibilityFilterOnValueChanged;
            viewComponent.SelectedSortType.ValueChanged += HandleSelectedSortTypeOnValueChanged;
            viewComponent.SelectedSortOrder.ValueChanged += HandleSelectedSortOrderOnValueChanged;
            viewComponent.SelectedPublishedFilter.ValueChanged += HandleSelectedPublishedFilterOnValueChanged;
            viewComponent.SearchText.ValueChanged += HandleSelectedSearchTextChanged;
            viewComponent.ResetFiltersRequested += HandleViewComponentResetFiltersRequested;
            viewComponent.LoadMoreModelsRequested += HandleViewComponentLoadMoreModelsRequested;
        }

        /// <summary>
        /// Returns default when no category is selected yet. Otherwise it fetches the requested
        /// pages one by one, one query per page, and takes the total count from the first response
        /// only. For example, pages 2 and 3 with size 20 make two queries and fill ModelPages keys
        /// 2 and 3.
        /// </summary>
        async UniTask<ModelResult<GalleryModel>> RequestModels(List<int> pages, int pageSize)
        { 

            if (CurrentCategory == null) { return default; }

            ModelResult<GalleryModel> result = new ModelResult<GalleryModel>()
            {
                ModelPages = new Dictionary<int, GalleryModel[]>(),
            };

            // Built once, so every page of one request uses the same filters and search text.
            GalleryModelQueryParameters param = new GalleryModelQueryParameters()
            {
                PublishDateFilter = _galleryPreferences.PublishDateFilter.Value,
                VisibilityFilter = _galleryPreferences.VisibilityFilter.Value,
                SortType = _galleryPreferences.SortType.Value,
                SortOrder = _galleryPreferences.SortOrder.Value,
                TextFilter = _viewComponent.SearchText.Value 
            };
            bool setTotalCount = false;
            foreach (int page in pages)
            {
                GalleryModelQueryResult modelResult = await CurrentCategory.GetModelsAsync(page, pageSize, param);
                if (!setTotalCount)
                {
                    result.TotalCount = modelResult.TotalResults;
                    setTotalCount = true;
                }
                // A null Results list becomes an empty page. A page number repeated in pages
                // throws from Dictionary.Add.
                result.ModelPages.Add(page, modelResult.Results?.ToArray() ?? System.Array.Empty<GalleryModel>());
            }
            return result;
        }

        void HandleSelectedPublishedFilterOnValueChanged(int _, int newValue)
        {
            // The selector's index is mapped through the configured order array to the enum value;
            // the old index is not used. The next three handlers work the same way.
            _galleryPreferences.PublishDateFilter.Value = GalleryEnumConfiguration.PublishedFilterOrder[newValue];
        }

        void HandleSelectedSortOrderOnValueChanged(int _, int newValue)
        {
            _galleryPreferences.SortOrder.Value = GalleryEnumConfiguration.SortOrderOrder[newValue];
        }

        void HandleSelectedSortTypeOnValueChanged(int _, int newValue)
        {
            _galleryPreferences.SortType.Value = GalleryEnumConfiguration.GalleryModelSortTypeOrder[newValue];
        }

        void HandleSelectedVisibilityFilterOnValueChanged(int _, int newValue)
        {
            _galleryPreferences.VisibilityFilter.Value = GalleryEnumConfiguration.VisibilityFilterOrder[newValue];
        }

        void HandleSelectedCategoryNameFilterOnValueChanged(string _, string newValue)
        {
            // Category selectors pass names, which are stored as they are; Refresh looks them up
            // in the category map later.
            _galleryPreferences.CategoryFilter.Value = newValue;
        }

        void HandleSelectedSearchTextChanged(string oldValue, string newValue)
        {
            // Passing default (false) means the saved scroll position is not restored after a
            // search change.
            if (!_hasLoaded) { return; }
            Refresh(loadSavedPosition: default);        
        }
        
        void HandleGalleryPreferencesFiltersChanged()
        {
            if (!_hasLoaded) { return; }
            Refresh(loadSavedPosition: default);
        }

        public void Activate()
        {
            // The selectors are set before FiltersChanged is subscribed, so any preference writes
            // their change events cause do not reach HandleGalleryPreferencesFiltersChanged.
            _viewComponent.SelectedCategoryNameFilter.Value = _galleryPreferences.CategoryFilter.Value;
            _viewComponent.SelectedVisibilityFilter.ConfigureSelectionFromPreference(_galleryPreferences.VisibilityFilter, GalleryEnumConfiguration.VisibilityFilterOrder, GalleryEnumConfiguration.ToDisplayName);
            _viewComponent.SelectedSortType.ConfigureSelectionFromPreference(_galleryPreferences.SortType, GalleryEnumConfiguration.GalleryModelSortTypeOrder, GalleryEnumConfiguration.ToDisplayName);
            _viewComponent.SelectedSortOrder.ConfigureSelectionFromPreference(_galleryPreferences.SortOrder, GalleryEnumConfiguration.SortOrderOrder, GalleryEnumConfiguration.ToDisplayName);
            _viewComponent.SelectedPublishedFilter.ConfigureSelectionFromPreference(_galleryPreferences.PublishDateFilter, GalleryEnumConfiguration.PublishedFilterOrder, GalleryEnumConfiguration.ToDisplayName);

            _galleryPreferences.FiltersChanged += HandleGalleryPreferencesFiltersChanged;

            _signalBus.Subscribe<LoginStateChangedSignal>(OnLoginStateChanged);

            // The first activation loads categories, which ends in Refresh. Later activations
            // refresh at once and may restore the saved position.
            if (_categoriesByName == null)
            {
                LoadCategoriesAsync().Forget();
            }
            else
            {
                Refresh(loadSavedPosition: true);
            }
        }

        public void Deactivate()
        {
            _signalBus.Unsubscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            _galleryPreferences.FiltersChanged -= HandleGalleryPreferencesFiltersChanged;
            // The selector subscriptions made in the constructor stay in place; only the
            // preference and login subscriptions are removed here.
            _modelHandler.Deactivate();
        }

        void Refresh(bool loadSavedPosition)
        {
            // Set first so search and filter events trigger refreshes from now on.
            _hasLoaded = true;

            _modelHandler.Clear();

            // Combines every query input, including the category name and search text. For
            // example, changing only the sort order gives a new hash, so the list starts again at
            // the top instead of at the saved position.
            int searchParamHash = System.HashCode.Combine(_galleryPreferences.SortType.Value, _galleryPreferences.SortOrder.Value,
                _galleryPreferences.PublishDateFilter.Value, _galleryPreferences.VisibilityFilter.Value, _galleryPreferences.CategoryFilter.Value,
                _viewComponent.SearchText.Value);

            if (searchParamHash != _savedSearchParamHash)
            {
                loadSavedPosition = false;
            }

            // An unknown stored category is logged and replaced by the popular category. The
            // preference is written without notification, so FiltersChanged does not start a
            // second refresh.
            if (_categoriesByName.TryGetValue(_galleryPreferences.CategoryFilter.Value, out IGalleryCategory category))
            {
                CurrentCategory = category;
            }
            else
            {
                UnityEngine.Debug.LogError($"Category not found: {_galleryPreferences.CategoryFilter.Value}");
                _galleryPreferences.CategoryFilter.SetValueWithoutNotify(_galleryCategoryService.PopularCategory.Name);
                _viewComponent.SelectedCategoryNameFilter.Value =_galleryCategoryService.PopularCategory.Name;
                
                CurrentCategory =
                    _categoriesByName[_galleryCategoryService.PopularCategory.Name];
            }

            // Selecting an activity category hides the visibility filter.
            ConfigureVisibilityFilter(CurrentCategory);

            _modelHandler.Refresh(loadSavedPosition);
            // Saved after the handler refresh, so the next Refresh compares against these
            // parameters.
            _savedSearchParamHash = searchParamHash;
        }
        
        void ConfigureVisibilityFilter(IGalleryCategory category)
        {
            bool showFilter = !_activityNames.Contains(category.Name);
            _viewComponent.ShowVisibilityFilter = showFilter;
        }

        /// <summary>
        /// Sets the preferences for staff picks: all visibility, most popular first, any publish
        /// date.
        /// </summary>
        public void SetFiltersForStaffPicks()
        {
            _galleryPreferences.CategoryFilter.Value = GalleryCategoryFilter.StaffPicks.GetDisplayName();
            _galleryPreferences.VisibilityFilter.Value = GalleryVisibilityFilter.All;
            _galleryPreferences.SortType.Value = GalleryModelSortType.Popularity;
            _galleryPreferences.SortOrder.Value = SortOrder.Descending;
            _galleryPreferences.PublishDateFilter.Value = GalleryPublishDateFilter.All;
        }

        void HandleViewComponentResetFiltersRequested()
        {
            // Deactivating first removes the FiltersChanged handler, so the writes below reach no
            // reload handler. Activate then syncs the selectors and refreshes once. Sort type and
            // sort order keep their current values.
            Deactivate();


            // Falls back to the popular category when the preference has an empty default.
            string category = !string.IsNullOrEmpty(_galleryPreferences.CategoryFilter.DefaultValue)
                ? _galleryPreferences.CategoryFilter.DefaultValue
                : _galleryCategoryService.PopularCategory.Name;
            
            _galleryPreferences.CategoryFilter.Value = category;
            _galleryPreferences.VisibilityFilter.Value = _galleryPreferences.VisibilityFilter.DefaultValue;
            _galleryPreferences.PublishDateFilter.Value = _galleryPreferences.PublishDateFilter.DefaultValue;
            
            Activate();
        }

        /// <summary>
        /// Shows the loading state, waits for the category service, then builds the name map and
        /// the two name lists the view shows. If the wait is cancelled, the tab continues with the
        /// fixed main categories and no activities.
        /// </summary>
        async UniTaskVoid LoadCategoriesAsync()
        {
            _viewComponent.IsLoadingModels = true;

            IReadOnlyList<IGalleryCategory> activityCategories;

            try
            {
                await _galleryCategoryService.WaitUntilInitializedAsync();
                activityCategories = _galleryCategoryService.ActivityCategories;
            }
            catch (System.OperationCanceledException)
            {
                activityCategories = new List<IGalleryCategory>();
            }
            
            // Main categories are added in this fixed order, which is also the order of the list
            // passed to the view.
            _categoriesByName = new Dictionary<string, IGalleryCategory>();

            List<string> mainCategoryNames = new List<string>();
            _activityNames = new List<string>();

            AddCategory(_galleryCategoryService.StaffPicksCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.PopularCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.VehiclesCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.SpaceCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.MechaCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.BuildingCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.AnimalCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.CharacterCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.SeasonalCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.LifeCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.MiscCategory, mainCategoryNames);

            // Activity names go to a separate list used both by the view and by
            // ConfigureVisibilityFilter. A name already in the map throws in AddCategory, because
            // the map uses Add.
            foreach (IGalleryCategory category in activityCategories)
            {
                AddCategory(category, _activityNames);
            }

            _viewComponent.MainCategories = mainCategoryNames.ToArray();
            _viewComponent.GalleryActivities = _activityNames.ToArray();

            string savedCategory = _galleryPreferences.CategoryFilter.Value;
            // An empty or unknown saved category is replaced by the popular one, without
            // notification, before the first Refresh reads it.
            if (string.IsNullOrEmpty(savedCategory) || !_categoriesByName.ContainsKey(savedCategory))
            {
                _galleryPreferences.CategoryFilter.SetValueWithoutNotify(_galleryCategoryService.PopularCategory.Name);
                _viewComponent.SelectedCategoryNameFilter.Value = _galleryCategoryService.PopularCategory.Name;
            }

            // Refresh needs _categoriesByName and _activityNames, which exist only from this
            // point.
            Refresh(loadSavedPosition: true);
        }

        void AddCategory(IGalleryCategory category, List<string> nameList)
        {
            string categoryName = category.Name;
            _categoriesByName.Add(categoryName, category);
            nameList.Add(categoryName);
        }

        void HandleViewComponentLoadMoreModelsRequested()
        {
            _modelHandler.FetchMoreModels();
        }

        void OnLoginStateChanged(LoginStateChangedSignal evt)
        {
            // The list is not reloaded; the handler only updates the like status of its items.
            _modelHandler.UpdateLikedStatus();
        }
    }
}
