/*
 * Lists the signed-in user's own gallery models on the My Studio tab, with sort and publish-status
 * filters. A PagedMyStudioModelHandler owns the list and its paging: it reports loading state and
 * total count to the parent view, opens details through the home-screen presenter and fetches
 * pages through RequestModels, which queries the gallery service with the current preference
 * values. Activate first syncs the three dropdowns from preferences, then subscribes to filter,
 * view, dropdown and login events and does a first load. Deactivate removes every one of those
 * subscriptions and deactivates the handler.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.Application.Services.Backend.Gallery;
using Studio.Application.Signals;
using Studio.DataModel.BackendData;
using Studio.Presentation.UI.Configuration;
using Studio.Presentation.Utility;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
    public class HomeScreenMyStudioTabPresenter : IHomeScreenMyStudioTabPresenter, ITabListener
    {
        private readonly SignalBus _signalBus;
        private readonly Application.Preferences.IHomeScreenGalleryPreferences _galleryPreferences;
        private readonly IGalleryModelService _galleryModelService;
        private readonly IBffAccessTokenService _tokenService;
        private readonly PagedMyStudioModelHandler _modelHandler;
        private readonly IHomeScreenPresenter _homeScreenPresenter;
        private readonly IHomeScreenMyStudioAndMyLikesTabViewComponent _parentViewComponent;

        public HomeScreenMyStudioTabPresenter(IHomeScreenPresenter homeScreenPresenter,
            IHomeScreenMyStudioAndMyLikesTabViewComponent parentViewComponent,
            IHomeScreenMyStudioTabViewComponent viewComponent, IWebCache<Texture2D> textureCache,
            SignalBus signalBus, IBffAccessTokenService tokenService, IGalleryModelService galleryModelService,
            IMyStudioItemPresenter.Factory myStudioItemControllerFactory,
            Application.Preferences.IHomeScreenGalleryPreferences galleryPreferences)
        {
            _homeScreenPresenter = homeScreenPresenter;
            _parentViewComponent = parentViewComponent;
            _signalBus = signalBus;
            _tokenService = tokenService;
            _galleryModelService = galleryModelService;
            _galleryPreferences = galleryPreferences;

            // The lambdas write loading state and total count straight into the parent view, which
            // is also handed to the My Likes presenter.
            _modelHandler = new PagedMyStudioModelHandler(myStudioItemControllerFactory, viewComponent.MyStudioItems,
                textureCache,
                val => parentViewComponent.IsLoadingModels = val,
                homeScreenPresenter.GoToModelDetails,
                val => parentViewComponent.TotalModelCount = val,
                RequestModels);
        }
        
        /// <summary>
        /// Starts one service request per requested page at once and waits for all of them. Each
        /// continuation adds its page's items under a lock, keyed by page number, and a null
        /// response leaves that page out. For pages [2, 3] where page 3 comes back null, ModelPages
        /// holds only key 2 and TotalCount comes from page 2. If every page is null, the result is
        /// an empty dictionary with a total of 0.
        /// </summary>
        private async UniTask<ModelResult<GalleryModel>> RequestModels(List<int> pages, int pageSize)
        {
            var modelPages = new Dictionary<int, GalleryModel[]>();
            var tasks = new List<UniTask>();
        
            var totalCount = 0;
            
            foreach (var page in pages)
            {
                // Sort type, sort order and publish filter are read from preferences as each
                // request starts.
                tasks.Add(_galleryModelService
                    .GetMyModelsAsync(page, pageSize, _galleryPreferences.MyModelsSortType
                        .Value, _galleryPreferences.SortOrder.Value, _galleryPreferences
                        .MyModelsPublishStatusFilter.Value)
                    .ContinueWith(modelList =>
                    {
                        if (modelList == null)
                        {
                            return;
                        }
                        
                        lock (modelPages)
                        {
                            // Each successful page overwrites the total, so the value returned is
                            // from whichever response finished last.
                            totalCount = modelList.TotalCount;
                            modelPages.Add(page, modelList.Items);
                        }
                    }));
            }
        
            await UniTask.WhenAll(tasks);
        
            return new ModelResult<GalleryModel>{TotalCount = totalCount, ModelPages = modelPages};
        }

        public void Activate()
        {
            // Setup UI to look like preferences
            UIConfigurationUtility.ConfigureSelectionFromPreference(_parentViewComponent.SelectedMyModelsSortType,
                _galleryPreferences.MyModelsSortType, GalleryEnumConfiguration.MyModelsSortTypeOrder,
                GalleryEnumConfiguration.ToDisplayName);
            
            UIConfigurationUtility.ConfigureSelectionFromPreference(_parentViewComponent.SelectedSortOrder,
                _galleryPreferences.SortOrder, GalleryEnumConfiguration.SortOrderOrder,
                GalleryEnumConfiguration.ToDisplayName);
            
            UIConfigurationUtility.ConfigureSelectionFromPreference(_parentViewComponent.SelectedPublishStatus,
                _galleryPreferences.MyModelsPublishStatusFilter, GalleryEnumConfiguration.PublishStatusOrder,
                GalleryEnumConfiguration.ToDisplayName);

            // Now wire up events
            _galleryPreferences.FiltersChanged += HandleGalleryPreferencesFiltersChanged;
            
            _parentViewComponent.ResetFiltersRequested += HandleParentViewComponentResetFiltersRequested;
            _parentViewComponent.NoResultsActionRequested += HandleParentViewComponentNoResultsActionRequested;
            
            _parentViewComponent.LoadMoreModelsRequested += HandleViewComponentLoadMoreModelsRequested;
            
            _signalBus.Subscribe<LoginStateChangedSignal>(HandleLoginStateChanged);

            _parentViewComponent.SelectedMyModelsSortType.ValueChanged += HandleSelectedSortTypeValueChanged;
            _parentViewComponent.SelectedSortOrder.ValueChanged += HandleSelectedSortOrderValueChanged;
            _parentViewComponent.SelectedPublishStatus.ValueChanged += HandleSelectedPublishStatusValueChanged;
            
            // The first load asks the handler to restore the saved position; reloads caused by
            // login or filter changes pass false.
            Refresh(true);
        }

        public void Deactivate()
        {
            _signalBus.Unsubscribe<LoginStateChangedSignal>(HandleLoginStateChanged);

            _galleryPreferences.FiltersChanged -= HandleGalleryPreferencesFiltersChanged;
            
            _parentViewComponent.ResetFiltersRequested -= HandleParentViewComponentResetFiltersRequested;
            _parentViewComponent.NoResultsActionRequested -= HandleParentViewComponentNoResultsActionRequested;
            
            _parentViewComponent.LoadMoreModelsRequested -= HandleViewComponentLoadMoreModelsRequested;
            
            _parentViewComponent.SelectedMyModelsSortType.ValueChanged -= HandleSelectedSortTypeValueChanged;
            _parentViewComponent.SelectedSortOrder.ValueChanged -= HandleSelectedSortOrderValueChanged;
            _parentViewComponent.SelectedPublishStatus.ValueChanged -= HandleSelectedPublishStatusValueChanged;
            
            _modelHandler.Deactivate();
        }

        /// <summary>
        /// The list is always cleared first, so a logged-out user sees an empty list instead of the
        /// previous models; only a logged-in user gets a reload.
        /// </summary>
        private void Refresh(bool loadSavedPosition)
        {
            _modelHandler.Clear();

            if (!_tokenService.IsLoggedIn)
            {
                return;
            }

            _modelHandler.Refresh(loadSavedPosition);
        }
        
        #region Event Handling

        private void HandleLoginStateChanged(LoginStateChangedSignal evt)
        {
            Refresh(false);
        }

        private void HandleGalleryPreferencesFiltersChanged()
        {
            Refresh(false);
        }

        /// <summary>
        /// Detaches every handler, resets only the publish status filter to its default, then
        /// reattaches. Sort type and sort order keep their values. While the handlers are detached,
        /// any notification raised by the assignment reaches none of them. Activate then re-syncs
        /// the dropdowns from preferences and reloads with the saved position.
        /// </summary>
        private void HandleParentViewComponentResetFiltersRequested()
        {
            Deactivate();
            
            _galleryPreferences.MyModelsPublishStatusFilter.Value =
                _galleryPreferences.MyModelsPublishStatusFilter.DefaultValue;
            
            Activate();
        }

        private void HandleParentViewComponentNoResultsActionRequested()
        {
            // Starts file creation without awaiting it.
            _homeScreenPresenter.CreateNewFile().Forget();
        }

        private void HandleViewComponentLoadMoreModelsRequested()
        {
            _modelHandler.FetchMoreModels();
        }

        /// <summary>
        /// newValue is an index into MyModelsSortTypeOrder, the same order Activate used to fill
        /// the dropdown; index 1 stores the second entry. The first argument is ignored, and this
        /// handler does not call Refresh itself.
        /// </summary>
        private void HandleSelectedSortTypeValueChanged(int m, int newValue)
        {
            _galleryPreferences.MyModelsSortType.Value = GalleryEnumConfiguration.MyModelsSortTypeOrder[newValue];
        }

        private void HandleSelectedSortOrderValueChanged(int m, int newValue)
        {
            // Same index mapping as the sort type handler, against SortOrderOrder.
            _galleryPreferences.SortOrder.Value = GalleryEnumConfiguration.SortOrderOrder[newValue];
        }

        private void HandleSelectedPublishStatusValueChanged(int m, int newValue)
        {
            // Same index mapping as the sort type handler, against PublishStatusOrder.
            _galleryPreferences.MyModelsPublishStatusFilter.Value = GalleryEnumConfiguration.PublishStatusOrder[newValue];
        }

        #endregion
    }
}
