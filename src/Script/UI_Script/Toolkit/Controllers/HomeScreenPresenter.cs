/*
 * Connects the home screen view to the rest of the app: button presses, keyboard shortcuts, file
 * browser open/close events and signal bus signals become link openings, sign-in/out, file
 * creation or opening, tutorial start and tab navigation. The constructor builds six tab
 * presenters, each given this presenter as its file opener and a per-screen texture cache.
 * Back/forward navigation relies on state shared across handlers: the last main tab, the last
 * detail item left, and a back button mode recomputed on every tab change. The signed-in user is
 * shown at once with no avatar, then replaced when the avatar download finishes, with a fresh
 * cancellation source per update. Close closes the view and cancels that download; the view's
 * Closed event then unsubscribes signals and file browser events and clears the local cache.
 */
using StudioFeatureTag = Script.Supports.StudioFeatureTag;
using System;
using System.Threading;
using System.Threading.Tasks;
using Script.PriviNex.Analytics;
using Script.Services;
using Cysharp.Threading.Tasks;
using Studio.Application.Preferences;
using Studio.Application.Services.Backend;
using Studio.Application.Services.Info;
using Studio.Application.Signals;
using Studio.Application.Tutorial;
using Studio.Common.Observables;
using Studio.DataModel.BackendData;
using Studio.Presentation.Events;
using Studio.Presentation.Services;
using Studio.Presentation.UI.Presenters.HomeScreen;
using Studio.UI.Components;
using Studio.UI.Handler;
using Studio.View.Data;
using Studio.View.Dialogs;
using Studio.View.SubComponents.HomeScreen.Tabs;
using Studio.View.Utility;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers
{
    /// <summary>
    /// Implements IHomeScreenFileOpener as well as the presenter interface, so the tab presenters,
    /// which receive this instance from their factories, can call back into the navigation and file
    /// methods below.
    /// </summary>
    public class HomeScreenPresenter : IHomeScreenPresenter, IHomeScreenFileOpener
    {
        private readonly IHomeScreenView _homeScreenView;
        private readonly IFileLoadingService _fileLoadingService;
        private readonly ITutorialManager _tutorialManager;
        private readonly IBffLoginDialogService _loginDialogService;
        private readonly IBffAccessTokenService _tokenService;
        private readonly ILoadedFileService _loadedFileService;
        private readonly IStudioAnalyticsService _analyticsService;
        private readonly IAppVersionService _appVersionService;
        private readonly IHomeScreenPreferences _homeScreenPreferences;
        private readonly SignalBus _signalBus;
        /// <summary>
        /// Injected cache used here only for the signed-in user's avatar; it is never cleared by
        /// this class.
        /// </summary>
        private readonly IWebCache<Texture2D> _globalTextureCache;
        /// <summary>
        /// Created per presenter from the factory, shared by all six tab presenters, and cleared in
        /// HandleClosed.
        /// </summary>
        private readonly IWebCache<Texture2D> _localTextureCache;
        private readonly IHomeScreenHomeTabPresenter _homeTabPresenter;
        private readonly IHomeScreenGalleryTabPresenter _galleryTabPresenter;
        private readonly IHomeScreenMyStudioAndMyLikesTabPresenter _myStudioAndMyLikesTabPresenter;
        private readonly IHomeScreenModelDetailsTabPresenter _modelDetailsTabPresenter;
        private readonly IHomeScreenLEGOSetDetailsTabPresenter _legoSetDetailsTabPresenter;
        private readonly IHomeScreenLEGOSetsTabPresenter _legoSetsTabPresenter;
        private readonly ILinkHandler _linkHandler;
        private readonly IExternalLinksService _externalLinksService;

        /// <summary>
        /// Replaced on every UpdateLoggedInUser call after the previous one is cancelled and
        /// disposed; Close cancels it and sets it to null.
        /// </summary>
        private CancellationTokenSource _updateLoggedInUserCancellationToken;
        /// <summary>
        /// Only ever set to Home, MyStudioAndMyLikes, Gallery or LEGOSets, so the Back button never
        /// returns to a details tab.
        /// </summary>
        private HomeScreenTab _lastMainTab;
        /// <summary>
        /// Item left by Back, kept so Forward can reopen it; only one of this and the next field is
        /// set at a time, and any tab change clears both.
        /// </summary>
        private GalleryModel _lastModelDetailsModel;
        private LEGOSetInfo _lastLEGOSetDetailsSet;

        public HomeScreenPresenter(
            IHomeScreenView homeScreenView,
            IFileLoadingService fileLoadingService,
            ITutorialManager tutorialManager,
            IBffLoginDialogService loginDialogService,
            IBffAccessTokenService tokenService,
            ILoadedFileService loadedFileService,
            IStudioAnalyticsService analyticsService,
            IAppVersionService appVersionService,
            IHomeScreenPreferences homeScreenPreferences,
            SignalBus signalBus,
            IWebCache<Texture2D> globalTextureCache,
            IWebCache<Texture2D>.Factory textureCacheFactory,
            IHomeScreenHomeTabPresenter.Factory homeTabControllerFactory,
            IHomeScreenGalleryTabPresenter.Factory galleryTabControllerFactory,
            IHomeScreenMyStudioAndMyLikesTabPresenter.Factory myStudioTabControllerFactory,
            IHomeScreenModelDetailsTabPresenter.Factory modelDetailsTabControllerFactory,
            IHomeScreenLEGOSetDetailsTabPresenter.Factory legoSetDetailsTabControllerFactory,
            IHomeScreenLEGOSetsTabPresenter.Factory legoSetsTabControllerFactory,
            ILinkHandler linkhandler,
            IExternalLinksService externalLinksService
        )
        {
            // Get reference to the view and stores dependency injected services
            _homeScreenView = homeScreenView;
            _fileLoadingService = fileLoadingService;
            _tutorialManager = tutorialManager;
            _loginDialogService = loginDialogService;
            _tokenService = tokenService;
            _loadedFileService = loadedFileService;
            _analyticsService = analyticsService;
            _appVersionService = appVersionService;
            _homeScreenPreferences = homeScreenPreferences;
            _signalBus = signalBus;
            _globalTextureCache = globalTextureCache;
            // Builds a new cache instead of injecting one, so tab images are cached for this
            // screen only.
            _localTextureCache = textureCacheFactory.Create();
            _linkHandler = linkhandler;
            _externalLinksService = externalLinksService;

            // Event listeners
            _homeScreenView.NewButtonPressed += HandleNewButtonPressed;
            _homeScreenView.OpenButtonPressed += HandleOpenButtonPressed;
            _homeScreenView.HelpButtonPressed += HandleHelpButtonPressed;
            _homeScreenView.ForumButtonPressed += HandleForumButtonPressed;
            _homeScreenView.TutorialButtonPressed += HandleTutorialButtonPressed;
            _homeScreenView.FeedbackButtonPressed += HandleFeedbackButtonPressed;
            _homeScreenView.SignInButtonPressed += HandleSignInButtonPressed;
            _homeScreenView.SignOutButtonPressed += HandleSignOutButtonPressed;
            _homeScreenView.BackButtonPressed += HandleBackButtonPressed;
            _homeScreenView.ForwardButtonPressed += HandleForwardButtonPressed;
            _homeScreenView.CloseButtonPressed += HandleCloseButtonPressed;
            _homeScreenView.Closed += HandleClosed;
            _homeScreenView.StudioLogoImagePressed += HandleStudioLogoImagePressed;
            _homeScreenView.Subscribe<StudioKeyboardShortcutEvent>(HandleKeyboardShortcutEvent);
            // FileBrowserHelper events are static; HandleClosed removes these two handlers so a
            // closed home screen no longer toggles its overlay.
            FileBrowserHelper.FileBrowserOpened += HandleFileBrowserOpened;
            FileBrowserHelper.FileBrowserClosed += HandleFileBrowserClosed;

            // Both signal subscriptions are removed in HandleClosed.
            _signalBus.Subscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            _signalBus.Subscribe<TryingToQuitSignal>(OnTryingToQuit);

            // Set initial state
            _homeScreenView.IsEarlyAccess = _appVersionService.IsEarlyAccess;
            // Read once here; later preference changes do not reach the view.
            _homeScreenView.IsFirstLaunch = _homeScreenPreferences.IsFirstLaunch.Value;
            // Runs before any tab presenter is registered, so the mode rests on whatever tab the
            // view starts on and on whether a file is loaded.
            UpdateHomeTabBackButton();
            UpdateLoggedInUser();

            // Create the tab presenters
            _homeTabPresenter = homeTabControllerFactory.Create(this, _homeScreenView.HomeTab, _localTextureCache);
            // Each tab presenter is built with this presenter, its own sub-view and the shared
            // local cache, then registered as the listener for its tab.
            _homeScreenView.TabView.SetListenerForTab(_homeTabPresenter, HomeScreenTab.Home);

            _galleryTabPresenter = galleryTabControllerFactory.Create(
                this,
                _homeScreenView.GalleryTab,
                _localTextureCache
            );
            _homeScreenView.TabView.SetListenerForTab(_galleryTabPresenter, HomeScreenTab.Gallery);

            _myStudioAndMyLikesTabPresenter = myStudioTabControllerFactory.Create(
                this,
                _homeScreenView.MyStudioAndMyLikesTab,
                _localTextureCache
            );
            _homeScreenView.TabView.SetListenerForTab(_myStudioAndMyLikesTabPresenter, HomeScreenTab.MyStudioAndMyLikes);

            _modelDetailsTabPresenter = modelDetailsTabControllerFactory.Create(
                this,
                _homeScreenView.ModelDetailsTab,
                _localTextureCache
            );
            _homeScreenView.TabView.SetListenerForTab(_modelDetailsTabPresenter, HomeScreenTab.ModelDetails);

            _legoSetDetailsTabPresenter = legoSetDetailsTabControllerFactory.Create(
                this,
                _homeScreenView.LEGOSetDetailsTab,
                _localTextureCache
            );
            _homeScreenView.TabView.SetListenerForTab(_legoSetDetailsTabPresenter, HomeScreenTab.LEGOSetDetails);

            _legoSetsTabPresenter = legoSetsTabControllerFactory.Create(
                this,
                _homeScreenView.LEGOSetsTab,
                _localTextureCache
            );
            _homeScreenView.TabView.SetListenerForTab(_legoSetsTabPresenter, HomeScreenTab.LEGOSets);

            // The preference is copied into the view before the ValueChanged handler is attached,
            // so this first assignment cannot call that handler.
            _homeScreenView.DisplayOnStart.Value = _homeScreenPreferences.ShowOnStart.Value;
            _homeScreenView.DisplayOnStart.ValueChanged += HandleHomeScreenViewDisplayOnStartValueChanged;
            // Attached only after all tab presenters are registered; from then on each tab switch
            // updates _lastMainTab, the forward targets and the back button mode.
            _homeScreenView.TabView.CurrentTabChanged += HandleTabViewCurrentTabChanged;
            _signalBus.Fire<HomeScreenOpenSignal>();
            _signalBus.Fire(new FeatureTagActivatedSignal(StudioFeatureTag.HomeScreen));
        }

        /// <summary>
        /// Only the new value is used; it is written straight to the stored ShowOnStart preference.
        /// </summary>
        private void HandleHomeScreenViewDisplayOnStartValueChanged(bool oldValue, bool newValue)
            => _homeScreenPreferences.ShowOnStart.Value = newValue;

        /// <summary>
        /// Details tabs take priority: viewing model or set details always gives LastTab, even with
        /// a file loaded. Otherwise a loaded file gives CloseScreen and no file gives None.
        /// Example: the Gallery tab with nothing loaded yields None, so Back does nothing.
        /// </summary>
        private void UpdateHomeTabBackButton()
        {
            var currentTab = _homeScreenView.TabView.CurrentTab;
            var isViewingModelOrSetDetails =
                currentTab is HomeScreenTab.ModelDetails or HomeScreenTab.LEGOSetDetails;
            if (isViewingModelOrSetDetails)
            {
                _homeScreenView.BackButtonMode = HomeScreenBackButtonMode.LastTab;
            }
            else if (_loadedFileService.LoadedFile != null)
            {
                _homeScreenView.BackButtonMode = HomeScreenBackButtonMode.CloseScreen;
            }
            else
            {
                _homeScreenView.BackButtonMode = HomeScreenBackButtonMode.None;
            }
        }

        private void UpdateLoggedInUser()
        {
            // Cancelling the previous source stops an earlier, slower avatar download from
            // overwriting the view after the user changes or signs out.
            _updateLoggedInUserCancellationToken?.Cancel();
            _updateLoggedInUserCancellationToken?.Dispose();
            // Kept in a local and passed along so the async method checks its own source, even
            // after the field has been replaced by a later call.
            var cts = _updateLoggedInUserCancellationToken = new CancellationTokenSource();

            var loggedInUser = _tokenService.LoggedInUser;
            // A signed-out state clears the account display and starts no download.
            if (loggedInUser == null)
            {
                _homeScreenView.SignedInUser = null;
                return;
            }

            _homeScreenView.SignedInUser = new IHomeScreenView.AccountInfo
            {
                Username = loggedInUser.Username,
                Avatar = null
            };

            // Started after the placeholder is assigned, so an avatar already cached, which
            // completes at once, is not replaced by the avatar-less placeholder.
            UpdateAvatarAsync(loggedInUser.AvatarUrl, loggedInUser.Username, cts).Forget();
        }

        /// <summary>
        /// Awaits the shared cache, then checks the source it was started with. If that source was
        /// cancelled, it throws to end the task without touching the view. A null texture leaves
        /// the avatar-less placeholder in place.
        /// </summary>
        private async UniTask UpdateAvatarAsync(string avatarURL, string username, CancellationTokenSource cts)
        {
            var avatarTexture = await _globalTextureCache.GetOrDownload(avatarURL);

            // if this operation got cancelled, stop all operations
            if (cts.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            if (avatarTexture == null)
            {
                return;
            }

            // Builds a new AccountInfo with the username captured at call time, not one read again
            // from the token service.
            _homeScreenView.SignedInUser = new IHomeScreenView.AccountInfo
            {
                Username = username,
                Avatar = avatarTexture
            };
        }

        // Close finishes the operations and closes the dialog
        private void Close()
        {
            // Setting the field to null afterwards makes later Cancel and Dispose calls no-ops,
            // since both are reached through null-conditional access.
            _homeScreenView.Close();
            _updateLoggedInUserCancellationToken?.Cancel();
            _updateLoggedInUserCancellationToken?.Dispose();
            _updateLoggedInUserCancellationToken = null;
        }

        /// <summary>
        /// A null tab or a details tab leaves _lastMainTab as it was. Both forward targets are
        /// cleared on every change, including the change made by GoToLastMainTab during Back, which
        /// is why Back restores them afterwards.
        /// </summary>
        private void HandleTabViewCurrentTabChanged(HomeScreenTab? obj)
        {
            if (obj is HomeScreenTab.Home
                or HomeScreenTab.MyStudioAndMyLikes
                or HomeScreenTab.Gallery
                or HomeScreenTab.LEGOSets)
            {
                _lastMainTab = obj.Value;
            }

            _lastModelDetailsModel = null;
            _lastLEGOSetDetailsSet = null;
            UpdateHomeTabBackButton();
        }

        private void OnLoginStateChanged(LoginStateChangedSignal evt) => UpdateLoggedInUser();

        /// <summary>
        /// Quitting the app closes the home screen through the same path as the close buttons.
        /// </summary>
        private void OnTryingToQuit() => Close();

        /// <summary>
        /// Runs when the view reports it has closed; it fires the closed signal, drops both signal
        /// subscriptions and the static file browser handlers, and empties the local texture cache.
        /// </summary>
        private void HandleClosed()
        {
            _signalBus.Fire<HomeScreenClosedSignal>();
            _signalBus.Unsubscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            _signalBus.Unsubscribe<TryingToQuitSignal>(OnTryingToQuit);
            _localTextureCache.ClearCache();

            FileBrowserHelper.FileBrowserOpened -= HandleFileBrowserOpened;
            FileBrowserHelper.FileBrowserClosed -= HandleFileBrowserClosed;
        }

        /// <summary>
        /// If the link key has no entry, nothing happens; the same pattern is used by the help,
        /// forum and feedback handlers.
        /// </summary>
        private void HandleStudioLogoImagePressed()
        {
            if (_externalLinksService.TryGetExternalLink(
                    ExternalLinkKeyEnum.StudioWebsite,
                    out var studioWebsiteUrl))
            {
                _linkHandler.OpenLink(studioWebsiteUrl);
            }
        }

        private void HandleSignInButtonPressed() =>
            _loginDialogService.LoginInteractively();

        /// <summary>
        /// The logout task is not awaited.
        /// </summary>
        private void HandleSignOutButtonPressed() => _tokenService.Logout().Forget();

        private void HandleNewButtonPressed() => CreateNewFile().Forget();

        private void HandleOpenButtonPressed()
        {
            // Close is handed to the file browser as a callback rather than called here, so the
            // home screen stays open until the browser invokes it.
            FileBrowserHelper.Current.OpenModel(Close);
        }

        private void HandleHelpButtonPressed()
        {
            if (_externalLinksService.TryGetExternalLink(
                    ExternalLinkKeyEnum.HelpAndKnowledgebase,
                    out var helpAndKnowledgebaseLink))
            {
                _linkHandler.OpenLink(helpAndKnowledgebaseLink);
            }
        }

        private void HandleForumButtonPressed()
        {
            if (_externalLinksService.TryGetExternalLink(
                    ExternalLinkKeyEnum.Forum,
                    out var forumLink))
            {
                _linkHandler.OpenLink(forumLink);
            }
        }

        private void HandleFeedbackButtonPressed()
        {
            // Feedback only works in early access; the && skips the link lookup otherwise.
            if (_appVersionService.IsEarlyAccess
                && _externalLinksService.TryGetExternalLink(
                    ExternalLinkKeyEnum.SubmitIssuesGoogleForm,
                    out var feedbackGoogleFormLink
                ))
            {
                _linkHandler.OpenLink(feedbackGoogleFormLink);
            }
        }

        private void HandleTutorialButtonPressed() => GoToTutorial();

        /// <summary>
        /// Acts on the mode last set by UpdateHomeTabBackButton: CloseScreen closes, LastTab
        /// returns to the last main tab, None does nothing.
        /// </summary>
        private void HandleBackButtonPressed()
        {
            switch (_homeScreenView.BackButtonMode)
            {
                case HomeScreenBackButtonMode.CloseScreen:
                    Close();
                    break;
                case HomeScreenBackButtonMode.LastTab:
                    // The details item must be read before navigating, because the tab change
                    // clears both forward fields. Example: viewing model M, Back captures M,
                    // GoToLastMainTab switches tab and the handler clears the fields, then M is
                    // stored so Forward can reopen it.
                    GalleryModel lastModelDetailsModel = null;
                    LEGOSetInfo lastLEGOSetDetailsSet = null;
                    if (_homeScreenView.TabView.CurrentTab == HomeScreenTab.ModelDetails)
                    {
                        lastModelDetailsModel = _modelDetailsTabPresenter.ModelInfo;
                    }
                    else if (_homeScreenView.TabView.CurrentTab == HomeScreenTab.LEGOSetDetails)
                    {
                        lastLEGOSetDetailsSet = _legoSetDetailsTabPresenter.SetInfo;
                    }

                    GoToLastMainTab();
                    if (lastModelDetailsModel != null)
                    {
                        _lastModelDetailsModel = lastModelDetailsModel;
                    }
                    else if (lastLEGOSetDetailsSet != null)
                    {
                        _lastLEGOSetDetailsSet = lastLEGOSetDetailsSet;
                    }

                    break;
                case HomeScreenBackButtonMode.None:
                    break;
                default:
                    // Reached only by a mode value outside the three handled cases.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A model takes priority over a set; if neither was stored by Back, the press does
        /// nothing.
        /// </summary>
        private void HandleForwardButtonPressed()
        {
            if (_lastModelDetailsModel != null)
            {
                GoToModelDetails(_lastModelDetailsModel);
            }
            else if (_lastLEGOSetDetailsSet != null)
            {
                GoToLEGOSetDetails(_lastLEGOSetDetailsSet);
            }
        }

        /// <summary>
        /// With a file loaded, the screen just closes; otherwise an empty model is created first,
        /// and CreateNewFile closes afterwards.
        /// </summary>
        private void HandleCloseButtonPressed()
        {
            if (_loadedFileService.LoadedFile != null)
            {
                Close();
            }
            else
            {
                CreateNewFile().Forget();
            }
        }

        /// <summary>
        /// The overlay stays up from the browser's open event until its close event.
        /// </summary>
        private void HandleFileBrowserOpened() => _homeScreenView.ShowBlockingOverlay = true;

        private void HandleFileBrowserClosed() => _homeScreenView.ShowBlockingOverlay = false;

        /// <summary>
        /// Returns true for the five handled shortcuts and false for any other, marking it as not
        /// handled. Each case runs the same handler as the matching button.
        /// </summary>
        private bool HandleKeyboardShortcutEvent(ViewEvent<StudioKeyboardShortcutEvent> evt)
        {
            switch (evt.EventData.Value)
            {
                case Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.Back:
                    HandleBackButtonPressed();
                    return true;
                case Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.Forward:
                    HandleForwardButtonPressed();
                    return true;
                case Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.Home_New:
                    HandleNewButtonPressed();
                    return true;
                case Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.Home_Open:
                    HandleOpenButtonPressed();
                    return true;
                case Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.Home_Close:
                    HandleCloseButtonPressed();
                    return true;
                default:
                    break;
            }


            return false;
        }

        /// <summary>
        /// Close runs only after the empty model has been created; if creation throws, the screen
        /// stays open.
        /// </summary>
        public async UniTask CreateNewFile()
        {
            await _fileLoadingService.CreateEmptyModel();
            Close();
        }

        public void GoToStaffPicks()
        {
            // Filters are applied before the switch, so the Gallery tab shows staff picks when it
            // becomes current.
            _galleryTabPresenter.SetFiltersForStaffPicks();
            _homeScreenView.TabView.CurrentTab = HomeScreenTab.Gallery;
        }

        public void GoToGallery()
        {
            _homeScreenView.TabView.CurrentTab = HomeScreenTab.Gallery;
        }

        public void GoToLikedDesignsTab()
        {
            _homeScreenView.TabView.CurrentTab = HomeScreenTab.MyStudioAndMyLikes;
            // Sets the outer tab first, then selects MyLikes in the nested tab view.
            _homeScreenView.MyStudioAndMyLikesTab.TabView.CurrentTab = HomeScreenMyStudioAndMyLikesTab.MyLikes;
        }

        public void GoToLEGOSetsTab() => _homeScreenView.TabView.CurrentTab = HomeScreenTab.LEGOSets;

        public void GoToTutorial()
        {
            // Starts the tutorial and reports the feature use before closing the screen.
            _tutorialManager.StartTutorial();
            _analyticsService.ReportFeatureUsage("Tutorial", "enter from home screen");
            Close();
        }

        public void OpenFile(
            string path,
            bool setToModified = false,
            string defaultFilePath = null,
            bool addToRecentlyOpenedModels = true
        )
        {
            // The open call is not awaited; the screen closes straight after it is issued.
            _fileLoadingService.OpenModelByPath(path, setToModified, defaultFilePath, addToRecentlyOpenedModels);
            Close();
        }

        public void GoToModelDetails(GalleryModel model)
        {
            // Switching the tab first runs the change handler, which clears the forward targets
            // and sets the back button to LastTab; the details then load without being awaited.
            _homeScreenView.TabView.CurrentTab = HomeScreenTab.ModelDetails;
            _modelDetailsTabPresenter.LoadModelDetailsAsync(model, registerView: true).Forget();
        }

        public void GoToLEGOSetDetails(LEGOSetInfo set)
        {
            _homeScreenView.TabView.CurrentTab = HomeScreenTab.LEGOSetDetails;
            // Same order as GoToModelDetails: tab switch first, then an unawaited load of the set
            // details.
            _legoSetDetailsTabPresenter.LoadLEGOSetDetailsAsync(set).Forget();
        }

        public void GoToLastMainTab()
        {
            // If no main tab has been selected yet, this uses the enum's default value.
            _homeScreenView.TabView.CurrentTab = _lastMainTab;
        }
    }
}
