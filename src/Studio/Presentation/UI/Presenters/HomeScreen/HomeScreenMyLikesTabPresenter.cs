/*
 * Runs the My Likes tab, which lists the models the logged-in user has liked. Paging, item
 * creation, the loading flag and the total count are delegated to a PagedGalleryModelHandler. This
 * presenter supplies RequestModels, which fetches the requested pages in parallel using the
 * current gallery preferences. Activate sets the four sort and filter dropdowns from the
 * preferences, subscribes to preference, view and login events, and refreshes. Deactivate undoes
 * every subscription and deactivates the handler. Filter and login changes rebuild the list from
 * scratch, and a logged-out user sees an empty list.
 */
using Cysharp.Threading.Tasks;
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
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
    public class HomeScreenMyLikesTabPresenter : IHomeScreenMyLikesTabPresenter, ITabListener
    {
        private readonly SignalBus _signalBus;
        private readonly IHomeScreenGalleryPreferences _galleryPreferences;
        private readonly IGalleryModelService _galleryModelService;
        private readonly IBffAccessTokenService _tokenService;
        /// <summary>
        /// Owns the list's paging state; this presenter only tells it when to clear, refresh or
        /// fetch more.
        /// </summary>
        private readonly PagedGalleryModelHandler _modelHandler;
        private readonly IHomeScreenPresenter _homeScreenPresenter;
        private readonly IHomeScreenMyLikesTabViewComponent _viewComponent;
        private readonly IHomeScreenMyStudioAndMyLikesTabViewComponent _parentViewComponent;

        public HomeScreenMyLikesTabPresenter
        (
            IHomeScreenPresenter homeScreenPresenter,
            IHomeScreenMyStudioAndMyLikesTabViewComponent parentViewComponent,
            IHomeScreenMyLikesTabViewComponent viewComponent,
            IWebCache<Texture2D> textureCache,
            IBffAccessTokenService tokenService,
            IBffLoginDialogService loginDialogService,
            IGalleryItemPresenter.Factory galleryItemControllerFactory,
            SignalBus signalBus,
            IGalleryModelService galleryModelService,
            IHomeScreenGalleryPreferences galleryPreferences
        )
        {
            _signalBus = signalBus;
            _galleryPreferences = galleryPreferences;
            _galleryModelService = galleryModelService;
            _tokenService = tokenService;

            _homeScreenPresenter = homeScreenPresenter;
            _viewComponent = viewComponent;
            _parentViewComponent = parentViewComponent;

            // The callbacks drive the parent's loading indicator and total count, open model
            // details when an item is chosen, and fetch pages through RequestModels.
            _modelHandler = new PagedGalleryModelHandler(tokenService, loginDialogService,
                galleryItemControllerFactory, galleryModelService,
                _viewComponent.GalleryItems, textureCache,
                (val) => _parentViewComponent.IsLoadingModels = val,
                homeScreenPresenter.GoToModelDetails,
                (val) => _parentViewComponent.TotalModelCount = val,
                RequestModels);
        }

        /// <summary>
        /// Starts one request per page at once and waits for all of them. A page whose response is
        /// null is left out of the dictionary, so the caller can see gaps. TotalCount comes from
        /// whichever response was stored last, and is 0 if all fail. For pages [2, 3] with size 20,
        /// two requests run and the result holds keys 2 and 3.
        /// </summary>
        private async UniTask<ModelResult<GalleryModel>> RequestModels(List<int> pages, int pageSize)
        {
            var modelPages = new Dictionary<int, GalleryModel[]>();
            var tasks = new List<UniTask>();

            int totalCount = 0;

            foreach (int page in pages)
            {
                tasks.Add(_galleryModelService.GetMyLikedModelsAsync(page, pageSize, _galleryPreferences.PublishDateFilter.Value, _galleryPreferences.SortType.Value, _galleryPreferences.SortOrder.Value, _galleryPreferences.VisibilityFilter.Value, GalleryCategoryFilter.FULL_GALLERY_MINUS_DEFAULT).ContinueWith(modelList =>
                {
                    if (modelList == null)
                    {
                        return;
                    }

                    // The lock serialises writes to the shared dictionary and count from the
                    // separate continuations.
                    lock (modelPages)
                    {
                        totalCount = modelList.TotalCount;
                        // Page numbers must be distinct, because Add throws on a duplicate key.
                        modelPages.Add(page, modelList.Items);
                    }
                }));
            }

            await UniTask.WhenAll(tasks);

            return new ModelResult<GalleryModel>
            {
                TotalCount = totalCount,
                ModelPages = modelPages
            };
        }

        public void Activate()
        {
            // The dropdowns are set from the stored preferences before their ValueChanged handlers
            // are attached, so this setup does not write back to the preferences.
            UIConfigurationUtility.ConfigureSelectionFromPreference(_parentViewComponent.SelectedSortType, _galleryPreferences.SortType, GalleryEnumConfiguration.GalleryModelSortTypeOrder, GalleryEnumConfiguration.ToDisplayName);
            UIConfigurationUtility.ConfigureSelectionFromPreference(_parentViewComponent.SelectedSortOrder, _galleryPreferences.SortOrder, GalleryEnumConfiguration.SortOrderOrder, GalleryEnumConfiguration.ToDisplayName);
            UIConfigurationUtility.ConfigureSelectionFromPreference(_parentViewComponent.SelectedVisibilityFilter, _galleryPreferences.VisibilityFilter, GalleryEnumConfiguration.VisibilityFilterOrder, GalleryEnumConfiguration.ToDisplayName);
            UIConfigurationUtility.ConfigureSelectionFromPreference(_parentViewComponent.SelectedPublishedFilter, _galleryPreferences.PublishDateFilter, GalleryEnumConfiguration.PublishedFilterOrder, GalleryEnumConfiguration.ToDisplayName);

            _galleryPreferences.FiltersChanged += HandleGalleryPreferencesFiltersChanged;

            _parentViewComponent.ResetFiltersRequested += HandleParentViewComponentResetFiltersRequested;
            _parentViewComponent.NoResultsActionRequested += HandleParentViewComponentNoResultsActionButtonPressed;
            _parentViewComponent.LoadMoreModelsRequested += HandleViewComponentLoadMoreModelsRequested;

            _signalBus.Subscribe<LoginStateChangedSignal>(HandleLoginStateChanged);

            _parentViewComponent.SelectedSortType.ValueChanged += HandleSelectedSortTypeValueChanged;
            _parentViewComponent.SelectedSortOrder.ValueChanged += HandleSelectedSortOrderValueChanged;
            _parentViewComponent.SelectedVisibilityFilter.ValueChanged += HandleSelectedVisibilityFilterValueChanged;
            _parentViewComponent.SelectedPublishedFilter.ValueChanged += HandleSelectedPublishedFilterValueChanged;

            // Passes true so the handler may restore a saved position; filter and login refreshes
            // pass false.
            Refresh(true);
        }

        public void Deactivate()
        {
            _galleryPreferences.FiltersChanged -= HandleGalleryPreferencesFiltersChanged;

            _parentViewComponent.ResetFiltersRequested -= HandleParentViewComponentResetFiltersRequested;
            _parentViewComponent.NoResultsActionRequested -= HandleParentViewComponentNoResultsActionButtonPressed;
            _parentViewComponent.LoadMoreModelsRequested -= HandleViewComponentLoadMoreModelsRequested;

            _signalBus.Unsubscribe<LoginStateChangedSignal>(HandleLoginStateChanged);

            _parentViewComponent.SelectedSortType.ValueChanged -= HandleSelectedSortTypeValueChanged;
            _parentViewComponent.SelectedSortOrder.ValueChanged -= HandleSelectedSortOrderValueChanged;
            _parentViewComponent.SelectedVisibilityFilter.ValueChanged -= HandleSelectedVisibilityFilterValueChanged;
            _parentViewComponent.SelectedPublishedFilter.ValueChanged -= HandleSelectedPublishedFilterValueChanged;

            _modelHandler.Deactivate();
        }

        /// <summary>
        /// Clears first, so logging out leaves an empty list; models are only requested while
        /// logged in.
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

        private void HandleViewComponentLoadMoreModelsRequested()
        {
            _modelHandler.FetchMoreModels();
        }

        /// <summary>
        /// newValue is a dropdown index, mapped back to an enum value through the same order array
        /// used to fill the dropdown.
        /// </summary>
        private void HandleSelectedPublishedFilterValueChanged(int _, int newValue)
        {
            _galleryPreferences.PublishDateFilter.Value =
                GalleryEnumConfiguration.PublishedFilterOrder[newValue];
        }

        private void HandleSelectedSortOrderValueChanged(int _, int newValue)
        {
            _galleryPreferences.SortOrder.Value =
                GalleryEnumConfiguration.SortOrderOrder[newValue];
        }

        private void HandleSelectedSortTypeValueChanged(int _, int newValue)
        {
            _galleryPreferences.SortType.Value =
                GalleryEnumConfiguration.GalleryModelSortTypeOrder[newValue];
        }

        private void HandleSelectedVisibilityFilterValueChanged(int _, int newValue)
        {
            _galleryPreferences.VisibilityFilter.Value =
                GalleryEnumConfiguration.VisibilityFilterOrder[newValue];
        }

        /// <summary>
        /// Deactivating first means the preference resets below fire no handlers in this presenter.
        /// Activate then re-syncs the dropdowns and refreshes once. Only the visibility and
        /// publish-date filters are reset; the sort type and order are kept.
        /// </summary>
        private void HandleParentViewComponentResetFiltersRequested()
        {
            Deactivate();

            _galleryPreferences.VisibilityFilter.Value = _galleryPreferences.VisibilityFilter.DefaultValue;
            _galleryPreferences.PublishDateFilter.Value = _galleryPreferences.PublishDateFilter.DefaultValue;

            Activate();
        }

        private void HandleParentViewComponentNoResultsActionButtonPressed()
        {
            // The empty-state button sends the user to the main gallery to find models to like.
            _homeScreenPresenter.GoToGallery();
        }

        private void HandleLoginStateChanged(LoginStateChangedSignal evt)
        {
            Refresh(false);
        }

        /// <summary>
        /// Any filter change rebuilds the list from the start, without the saved position.
        /// </summary>
        private void HandleGalleryPreferencesFiltersChanged()
        {
            Refresh(false);
        }
    }
}
