/*
 * Drives the home tab of the home screen. On activation it shows the tutorial banner and recent
 * files right away, checks once whether the online backend is available, then loads staff picks,
 * liked models, featured items and set suggestions at the same time, and finally restores the
 * saved scroll position. Each section pairs a list of item presenters with a cancellation token
 * source: its Clear method cancels and disposes the source, empties the view's item container and
 * drops the presenters, and its load method clears before rebuilding. Deactivate saves the scroll
 * position and clears every section. While the tab is active, login changes update or refresh the
 * online sections, and button and item clicks are passed to the home-screen presenter for
 * navigation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration.Path;
using Studio.Application.Preferences;
using Studio.Application.Services.Backend;
using Studio.Application.Services.Backend.Gallery;
using Studio.Application.Services.Info;
using Studio.Application.Services.LEGOSetImport;
using Studio.Application.Signals;
using Studio.DataModel.BackendData;
using Studio.Presentation.Services;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Items;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using Zenject;
using File = System.IO.File;
using Path = System.IO.Path;
using SortOrder = Studio.NorveVik.Enums.Gallery.SortOrder;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
    public class HomeScreenHomeTabPresenter : IHomeScreenHomeTabPresenter, ITabListener
    {
        /// <summary>
        /// The fetch count is one more than the display count, so the shuffle picks nine items from
        /// a pool of up to ten.
        /// </summary>
        private const int k_StaffPickFetchCount = 10;
        private const int k_StaffPickDisplayCount = 9;
        /// <summary>
        /// Upper limits on items shown per section; shorter result lists show fewer items.
        /// </summary>
        private const int k_RecentFileDisplayCount = 6;
        private const int k_LikedModelDisplayCount = 6;
        private const int k_FeaturedItemDisplayCount = 6;

        /// <summary>
        /// Each list holds the presenters of the items currently in the matching view container and
        /// is emptied whenever that container is cleared.
        /// </summary>
        private readonly List<IGalleryItemPresenter> _staffPickModelControllers = new();
        private readonly List<IGalleryItemPresenter> _likedModelControllers = new();
        private readonly List<IRecentFileItemPresenter> _recentFileItemControllers = new();
        private readonly List<IFeaturedItemPresenter> _featuredItemControllers = new();
        private readonly List<ILEGOSetItemPresenter> _legoSetItemControllers = new();

        private readonly IThirdPartyServicesStatusService _thirdPartyServicesStatusService;
        private readonly IBffAccessTokenService _tokenService;
        private readonly IAppLaunchIDService _launchIDService;
        private readonly SignalBus _signalBus;
        private readonly IGalleryModelService _galleryModelService;
        private readonly IHomeScreenPresenter _homeScreenPresenter;
        private readonly IHomeScreenHomeTabViewComponent _viewComponent;
        private readonly IWebCache<Texture2D> _textureCache;
        private readonly IGalleryItemPresenter.Factory _galleryItemControllerFactory;
        private readonly IRecentFileItemPresenter.Factory _recentFileItemControllerFactory;
        private readonly IFeaturedItemPresenter.Factory _featuredItemControllerFactory;
        private readonly ILEGOSetItemPresenter.Factory _legoSetItemControllerFactory;
        private readonly ITutorialBannerPresenter _tutorialBannerPresenter;
        private readonly IRecentlyOpenedModels _recentlyOpenedModels;
        private readonly IFeaturedItemService _featuredItemService;
        private readonly ILEGOSetSuggestionService _setSuggestionService;

        /// <summary>
        /// One source per section, replaced on every load and set to null by that section's Clear
        /// method; cancelling it is how a stale load is dropped.
        /// </summary>
        private CancellationTokenSource _updateStaffPicksCancellationToken;
        private CancellationTokenSource _updateLikedItemsCancellationToken;
        private CancellationTokenSource _loadRecentFilesCancellationToken;
        private CancellationTokenSource _loadFeaturedItemsCancellationToken;
        private CancellationTokenSource _loadLEGOSetItemsCancellationToken;
        /// <summary>
        /// Captured in Deactivate and applied again after the next LoadContent finishes.
        /// </summary>
        private float _savedScrollPosition;

        /// <summary>
        /// One updater is shared by every gallery item presenter and is also used to refresh
        /// staff-pick like status when the login state changes.
        /// </summary>
        private readonly GalleryModelLikeStatusUpdater _galleryModelLikeStatusUpdater;
        /// <summary>
        /// Absolute path of the bundled sample folder; recent files under it are flagged as
        /// samples.
        /// </summary>
        private readonly string _sampleDirectory;

        /// <summary>
        /// Result of the latest availability check. Deactivate does not reset it, so a login signal
        /// that arrives before a new check finishes uses the previous value, which is false on the
        /// first activation.
        /// </summary>
        private bool _isOnline;

        public HomeScreenHomeTabPresenter(
            IThirdPartyServicesStatusService thirdPartyServicesStatusService,
            IBffAccessTokenService tokenService,
            IBffLoginDialogService loginDialogService,
            ITutorialBannerPresenter.Factory tutorialBannerControllerFactory,
            IRecentFileItemPresenter.Factory recentFileItemControllerFactory,
            IGalleryItemPresenter.Factory galleryItemControllerFactory,
            IFeaturedItemPresenter.Factory featuredItemControllerFactory,
            ILEGOSetItemPresenter.Factory legoSetItemControllerFactory,
            IAppLaunchIDService launchIDService,
            SignalBus signalBus,
            IGalleryModelService galleryModelService,
            StudioPath.AppDirectory appDirectory,
            IRecentlyOpenedModels recentlyOpenedModels,
            IFeaturedItemService featuredItemService,
            ILEGOSetSuggestionService setSuggestionService,
            IHomeScreenPresenter homeScreenPresenter,
            IHomeScreenHomeTabViewComponent viewComponent,
            IWebCache<Texture2D> textureCache)
        {
            _thirdPartyServicesStatusService = thirdPartyServicesStatusService;
            _tokenService = tokenService;

            // The banner presenter is created once for the view's banner subcomponent and is
            // activated and deactivated together with the tab.
            _tutorialBannerPresenter = tutorialBannerControllerFactory.Create(viewComponent.TutorialBannerViewComponent);
            _recentFileItemControllerFactory = recentFileItemControllerFactory;
            _galleryItemControllerFactory = galleryItemControllerFactory;
            _featuredItemControllerFactory = featuredItemControllerFactory;
            _legoSetItemControllerFactory = legoSetItemControllerFactory;
            _launchIDService = launchIDService;
            _signalBus = signalBus;
            _galleryModelService = galleryModelService;
            _recentlyOpenedModels = recentlyOpenedModels;
            _featuredItemService = featuredItemService;
            _setSuggestionService = setSuggestionService;
            _homeScreenPresenter = homeScreenPresenter;
            _viewComponent = viewComponent;
            _textureCache = textureCache;

            // GetFullPath normalizes the folder so LoadRecentFiles can compare it with the
            // normalized form of each recent path.
            _sampleDirectory = Path.GetFullPath(Path.Combine(appDirectory.Path, "Sample"));
            _galleryModelLikeStatusUpdater = new GalleryModelLikeStatusUpdater(tokenService, loginDialogService, _galleryModelService);

            // View button handlers are attached for the whole life of the presenter, while the
            // login signal is subscribed only between Activate and Deactivate.
            _viewComponent.ViewMoreStaffPicksButtonPressed += HandleViewComponentViewMoreStaffPicksButtonPressed;
            _viewComponent.ViewMoreLikedItemsButtonPressed += HandleViewComponentViewMoreLikedItemsButtonPressed;
            _viewComponent.ViewMoreLEGOSetsButtonPressed += HandleViewComponentViewMoreLEGOSetsButtonPressed;
        }

        public void Activate()
        {
            // Paired with the Unsubscribe in Deactivate, so login changes are handled only while
            // the tab is active.
            _signalBus.Subscribe<LoginStateChangedSignal>(OnLoginStateChanged);

            // Fire-and-forget: Activate returns before any content has loaded.
            LoadContent().Forget();
        }

        private async UniTaskVoid LoadContent()
        {
            // Tutorial banner and recent files need no network, so they appear before the
            // availability check.
            ActivateTutorialBanner();
            LoadRecentFiles();

            // This single check decides whether any of the four online sections load during this
            // activation.
            _isOnline = await _thirdPartyServicesStatusService.IsPriviNexServiceAvailableAsync();

            // All four loads start before any is awaited, so they run at the same time. If one is
            // cancelled by Deactivate and throws, WhenAll throws too and the scroll restore is
            // skipped.
            var staffPicksTask = RefreshStaffPicksAsync();
            var likedItemsTask = RefreshLikedItemsAsync();
            var featuredItemsTask = RefreshFeaturedItemsAsync();
            var lEGOSetItemsTask = RefreshLEGOSetItemsAsync();

            await UniTask.WhenAll(staffPicksTask, likedItemsTask, featuredItemsTask, lEGOSetItemsTask);

            // Wait until next frame, or ScrollPosition setter may not work
            await UniTask.NextFrame();

            // Only positive values are applied, because zero is already the top of a freshly
            // filled view.
            if (_savedScrollPosition > 0)
            {
                _viewComponent.ScrollPosition = _savedScrollPosition;
            }
        }

        public void Deactivate()
        {
            _signalBus.Unsubscribe<LoginStateChangedSignal>(OnLoginStateChanged);

            // Read before the sections are cleared, while the scroll view still holds its full
            // content.
            _savedScrollPosition = _viewComponent.ScrollPosition;

            DeactivateTutorialBanner();
            // Each Clear cancels its section's pending load, so loads that are still awaiting see
            // the cancellation and throw instead of filling a hidden tab.
            ClearStaffPicks();
            ClearLikedItems();
            ClearRecentFiles();
            ClearFeaturedItems();
            ClearLEGOSetItems();
        }

        private void HandleViewComponentViewMoreStaffPicksButtonPressed()
        {
            _homeScreenPresenter.GoToStaffPicks();
        }

        private void HandleViewComponentViewMoreLikedItemsButtonPressed()
        {
            _homeScreenPresenter.GoToLikedDesignsTab();
        }

        private void HandleViewComponentViewMoreLEGOSetsButtonPressed()
        {
            _homeScreenPresenter.GoToLEGOSetsTab();
        }

        private void OnLoginStateChanged(LoginStateChangedSignal evt)
        {
            // Staff picks need to be refreshed to update like status
            if (_staffPickModelControllers.Count > 0)
            {
                // The list is non-empty only after RefreshStaffPicksAsync has created the token,
                // and ClearStaffPicks empties the list when it nulls the token, so the token
                // exists here.
                _galleryModelLikeStatusUpdater.UpdateModelsLikedStatus(_staffPickModelControllers, _updateStaffPicksCancellationToken.Token);
            }

            // Liked items need to be refreshed to either show/remove
            RefreshLikedItemsAsync().Forget();

            // LEGO Sets need to be refreshed so that it can encourage users to log in
            RefreshLEGOSetItemsAsync().Forget();
        }

        private void TutorialBannerPresenterLaunched()
        {
            _homeScreenPresenter.GoToTutorial();
        }

        private void ActivateTutorialBanner()
        {
            _tutorialBannerPresenter.LaunchTutorial += TutorialBannerPresenterLaunched;
            _tutorialBannerPresenter.Activate();
        }

        private void DeactivateTutorialBanner()
        {
            _tutorialBannerPresenter.LaunchTutorial -= TutorialBannerPresenterLaunched;
            _tutorialBannerPresenter.Deactivate();
        }

        private void ClearRecentFiles()
        {
            // Cancelling stops the pending UpdateFileInfoAsync calls of the old presenters before
            // they are disposed below.
            _loadRecentFilesCancellationToken?.Cancel();
            _loadRecentFilesCancellationToken?.Dispose();
            _loadRecentFilesCancellationToken = null;

            _viewComponent.RecentFileItems.ClearItems();

            foreach (IRecentFileItemPresenter presenter in _recentFileItemControllers)
            {
                presenter.Dispose();
            }

            _recentFileItemControllers.Clear();
        }

        private void LoadRecentFiles()
        {
            ClearRecentFiles();

            // Stored in both the field and a local so that Clear can cancel it later and the loop
            // below uses this exact instance.
            var recentFileLoadToken = _loadRecentFilesCancellationToken = new CancellationTokenSource();

            var recentFiles = _recentlyOpenedModels.RecentlyOpenedModelPathList;
            // Shows at most six files, so a history of three paths shows three items.
            int displayCount = Mathf.Min(k_RecentFileDisplayCount, recentFiles.Count);

            for (int i = 0; i < displayCount; i++)
            {
                // Walks the list from its end, so the last entry appears first: with 10 paths, i =
                // 0 reads index 9 and i = 5 reads index 4.
                var filePath = recentFiles[recentFiles.Count - (i + 1)];
                var fileName = Path.GetFileName(filePath);
                // A path whose full form begins with the sample directory string is marked as a
                // sample.
                var isSample = Path.GetFullPath(filePath).StartsWith(_sampleDirectory);
                // The item starts with no thumbnail; the presenter's asynchronous file-info update
                // runs afterwards under this section's token.
                var viewComponent = _viewComponent.RecentFileItems.CreateItem(new IRecentFileItemViewComponent.InitializationData
                {
                    IsSample = isSample,
                    Name = fileName,
                    Thumbnail = null
                });

                var presenter = _recentFileItemControllerFactory.Create(viewComponent, new IRecentFileItemPresenter.InitializationData
                {
                    FilePath = filePath
                }, _homeScreenPresenter);

                presenter.UpdateFileInfoAsync(recentFileLoadToken.Token).Forget();
                _recentFileItemControllers.Add(presenter);
            }
        }

        private void ClearStaffPicks()
        {
            _updateStaffPicksCancellationToken?.Cancel();
            _updateStaffPicksCancellationToken?.Dispose();
            _updateStaffPicksCancellationToken = null;

            _viewComponent.StaffPickItems.ClearItems();

            _staffPickModelControllers.Clear();
        }

        private async UniTask RefreshStaffPicksAsync()
        {
            ClearStaffPicks();
            // The section stays hidden unless a non-empty result arrives.
            _viewComponent.ShowStaffPicks = false;

            if (!_isOnline)
            {
                return;
            }

            var cts = _updateStaffPicksCancellationToken = new CancellationTokenSource();

            // Requests page 1 of ten public staff picks, newest upload first, with an empty search
            // string.
            var result = await _galleryModelService.GetStaffPickedModelsAsync(
                1, k_StaffPickFetchCount,
                GalleryModelSortType.UploadDate, SortOrder.Descending,
                GalleryPublishDateFilter.All,
                GalleryVisibilityFilter.PublicOnly,
                "", _updateStaffPicksCancellationToken.Token
            );

            // Checks the local source rather than the field, because a Clear during the await
            // nulls or replaces the field. Throwing stops a stale result from being shown.
            if (cts.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            // A null result, null items or an empty array leave the section hidden.
            if (result == null || result.Items == null || result.Items.Length == 0)
            {
                return;
            }

            _viewComponent.ShowStaffPicks = true;

            var items = result.Items;

            // Randomize items
            var random = new System.Random(_launchIDService.CurrentAppLaunchID.GetHashCode());

            // Fisher–Yates shuffle: position i swaps with a random index from i to the end. For
            // example, with 10 items, i = 0 picks j from 0 to 9, and i = 9 can only swap with
            // itself.
            for (int i = 0; i < items.Length; i++)
            {
                // Move a random item to the beginning
                var j = random.Next(i, items.Length);
                (items[j], items[i]) = (items[i], items[j]);
            }

            // Takes the first nine of the shuffled items, or fewer if fewer came back.
            for (int i = 0; i < items.Length && i < k_StaffPickDisplayCount; i++)
            {
                var model = items[i];
                var viewComponent = _viewComponent.StaffPickItems.CreateItem(new IGalleryItemViewComponent.InitializationData());

                var presenter = _galleryItemControllerFactory.Create(model, _galleryModelLikeStatusUpdater, _textureCache);
                presenter.ViewComponent = viewComponent;

                presenter.UpdateImage(cts.Token).Forget();
                // The lambda captures the model declared inside this iteration, so each item opens
                // its own details.
                presenter.OpenDetailsRequested += () => _homeScreenPresenter.GoToModelDetails(model);

                _staffPickModelControllers.Add(presenter);
            }
        }

        private void ClearLikedItems()
        {
            _updateLikedItemsCancellationToken?.Cancel();
            _updateLikedItemsCancellationToken?.Dispose();
            _updateLikedItemsCancellationToken = null;

            _viewComponent.LikedItems.ClearItems();
            _likedModelControllers.Clear();
        }

        /// <summary>
        /// Public, and also called from the login signal handler so the section can appear or
        /// disappear when the user logs in or out.
        /// </summary>
        public async UniTask RefreshLikedItemsAsync()
        {
            ClearLikedItems();
            _viewComponent.ShowLikedItems = false;

            if (!_isOnline)
            {
                return;
            }

            // Liked models belong to a user, so a logged-out user sees no section and no request
            // is sent.
            if (!_tokenService.IsLoggedIn)
            {
                return;
            }

            var cts = _updateLikedItemsCancellationToken = new CancellationTokenSource();

            // Requests page 1 with six public liked models, most recently liked first.
            var result = await _galleryModelService.GetMyLikedModelsAsync(
                1, k_LikedModelDisplayCount,
                GalleryPublishDateFilter.All,
                GalleryModelSortType.LikeDate, SortOrder.Descending,
                GalleryVisibilityFilter.PublicOnly,
                GalleryCategoryFilter.All,
                "", _updateLikedItemsCancellationToken.Token
            );

            if (cts.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            var items = result.Items;

            // An empty array keeps the section hidden.
            if (items.Length == 0)
            {
                return;
            }

            _viewComponent.ShowLikedItems = true;

            foreach (var model in items)
            {
                // Liked items use default initialization data; the presenter fills the item after
                // creation.
                var viewComponent = _viewComponent.LikedItems.CreateItem(default);

                var presenter = _galleryItemControllerFactory.Create(model, _galleryModelLikeStatusUpdater, _textureCache);
                presenter.ViewComponent = viewComponent;

                presenter.UpdateImage(cts.Token).Forget();
                presenter.OpenDetailsRequested += () => _homeScreenPresenter.GoToModelDetails(model);

                _likedModelControllers.Add(presenter);
            }
        }

        private void ClearFeaturedItems()
        {
            _loadFeaturedItemsCancellationToken?.Cancel();
            _loadFeaturedItemsCancellationToken?.Dispose();
            _loadFeaturedItemsCancellationToken = null;

            _viewComponent.FeaturedItems.ClearItems();

            foreach (IFeaturedItemPresenter presenter in _featuredItemControllers)
            {
                presenter.Dispose();
            }

            _featuredItemControllers.Clear();
        }

        private async UniTask RefreshFeaturedItemsAsync()
        {
            ClearFeaturedItems();
            // Unlike staff picks and liked items, this section is made visible as soon as the
            // backend is available, before any items arrive.
            _viewComponent.ShowFeaturedItems = _isOnline;

            if (!_isOnline)
            {
                return;
            }

            var cts = _loadFeaturedItemsCancellationToken = new CancellationTokenSource();

            var items = await _featuredItemService.GetItemsAsync(cts.Token);
            if (cts.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            // A null list leaves the section visible but empty.
            if (items == null)
            {
                return;
            }

            // Take limits the section to six items and also accepts shorter lists.
            foreach (var item in items.Take(k_FeaturedItemDisplayCount))
            {
                var view = _viewComponent.FeaturedItems.CreateItem(default);

                var presenter = _featuredItemControllerFactory.Create(item, _textureCache);
                presenter.ViewComponent = view;

                // Image or video loading runs in the background under this section's token, so
                // Clear stops it.
                presenter.UpdateImageOrVideo(cts.Token).Forget();

                _featuredItemControllers.Add(presenter);

                // Dismissing removes only that item's view and its presenter from the list; the
                // other items stay.
                presenter.Dismissed += () =>
                {
                    _viewComponent.FeaturedItems.RemoveItem(view);
                    _featuredItemControllers.Remove(presenter);
                };
            }
        }

        private void ClearLEGOSetItems()
        {
            _loadLEGOSetItemsCancellationToken?.Cancel();
            _loadLEGOSetItemsCancellationToken?.Dispose();
            _loadLEGOSetItemsCancellationToken = null;

            _viewComponent.LEGOSetItems.ClearItems();
            _legoSetItemControllers.Clear();
        }

        private async UniTask RefreshLEGOSetItemsAsync()
        {
            ClearLEGOSetItems();
            // Shown as soon as the backend is available, so the placeholders below are visible
            // while suggestions load.
            _viewComponent.ShowLEGOSetItems = _isOnline;

            if (!_isOnline)
            {
                return;
            }

            var cts = _loadLEGOSetItemsCancellationToken = new CancellationTokenSource();

            // One placeholder is created for each target suggestion before the request, so the
            // row's layout is fixed while loading.
            int maxSuggestions = _setSuggestionService.TargetSuggestionCount;
            var views = new ILEGOSetItemViewComponent[maxSuggestions];
            for (int i = 0; i < views.Length; i++)
            {
                // Create display items first with default view, then fill with information after results are retrieved
                views[i] = _viewComponent.LEGOSetItems.CreateItem(default);
            }

            var result = await _setSuggestionService.GetSuggestedLEGOSetsAsync(cts.Token);

            // A null result leaves the empty placeholders in place.
            if (result == null)
            {
                return;
            }

            // Bounded by both counts: results beyond the placeholders are ignored, and
            // placeholders beyond the results stay unfilled until removed below.
            for (int i = 0; i < result.Count && i < views.Length; i++)
            {
                var info = result[i];
                var view = views[i];
                var presenter = _legoSetItemControllerFactory.Create(info, _textureCache);
                presenter.ViewComponent = view;

                presenter.UpdateInfo(cts.Token).Forget();
                // Each click opens the details of the suggestion captured for that item.
                presenter.OpenDetailsRequested += () => _homeScreenPresenter.GoToLEGOSetDetails(info);

                _legoSetItemControllers.Add(presenter);
            }

            // We dont show all 6 sets if there are less than 6 sets in that collection
            // so we remove the available empty items in that case.
            if (result.Count < maxSuggestions)
            {
                // Removes the unfilled placeholders at the end: with a target of 6 and 4 results,
                // it removes 2 items starting at index 4.
                _viewComponent.LEGOSetItems.RemoveRange(result.Count, maxSuggestions - result.Count);
            }
        }
    }
}
