/*
 * Drives the combined My Studio and My Likes home-screen tab. The constructor builds both child
 * tab presenters through their factories, giving each the shared home-screen presenter, this view
 * and its own sub-view, and registers each one as the listener for its tab. Activate mirrors the
 * login state into the view, restores the last selected tab and starts listening for login
 * changes. Deactivate remembers the tab, clears it and stops listening, so the two calls are meant
 * to come in pairs.
 */
using Studio.Application.Services.Backend;
using Studio.Application.Signals;
using Studio.Presentation.Services;
using Studio.UI.Components;
using Studio.View.Data;
using Studio.View.SubComponents.HomeScreen.Tabs;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
    public class HomeScreenMyStudioAndMyLikesTabPresenter : IHomeScreenMyStudioAndMyLikesTabPresenter, ITabListener
    {
        private readonly IBffAccessTokenService _tokenService;
        private readonly IBffLoginDialogService _loginDialogService;
        private readonly IHomeScreenMyStudioTabPresenter _myStudioTabPresenter;
        private readonly IHomeScreenMyLikesTabPresenter _myLikesTabPresenter;
        private readonly SignalBus _signalBus;
        private readonly IHomeScreenPresenter _homeScreenPresenter;
        private readonly IHomeScreenMyStudioAndMyLikesTabViewComponent _viewComponent;
        /// <summary>
        /// Tab that was current at the last Deactivate; it stays null until then, so the first
        /// Activate falls back to My Studio.
        /// </summary>
        private HomeScreenMyStudioAndMyLikesTab? _savedTab;

        public HomeScreenMyStudioAndMyLikesTabPresenter(IBffAccessTokenService tokenService, IBffLoginDialogService loginDialogService,
            IHomeScreenMyStudioTabPresenter.Factory myStudioTabControllerFactory,
            IHomeScreenMyLikesTabPresenter.Factory myLikesTabControllerFactory, SignalBus signalBus,
            IHomeScreenPresenter homeScreenPresenter, IHomeScreenMyStudioAndMyLikesTabViewComponent viewComponent,
            IWebCache<UnityEngine.Texture2D> textureCache)
        {
            _tokenService = tokenService;
            _loginDialogService = loginDialogService;
            _homeScreenPresenter = homeScreenPresenter;
            _viewComponent = viewComponent;
            _signalBus = signalBus;

            _myStudioTabPresenter = myStudioTabControllerFactory.Create(homeScreenPresenter, viewComponent,
                viewComponent.MyStudioTab, textureCache);
            _myLikesTabPresenter = myLikesTabControllerFactory.Create(homeScreenPresenter, viewComponent,
                viewComponent.MyLikesTab, textureCache);
            
            // No tab is current until Activate picks one, which is what lets the ??= assignment
            // there choose the tab.
            _viewComponent.TabView.CurrentTab = null;
            _viewComponent.TabView.SetListenerForTab(_myStudioTabPresenter, HomeScreenMyStudioAndMyLikesTab.MyStudio);
            _viewComponent.TabView.SetListenerForTab(_myLikesTabPresenter, HomeScreenMyStudioAndMyLikesTab.MyLikes);

            viewComponent.LoginButtonPressed += HandleViewComponentLoginButtonPressed;
        }

        public void Activate()
        {
            _viewComponent.IsLoggedIn = _tokenService.IsLoggedIn;
            
            // Only fills an empty selection, taking the saved tab first and My Studio otherwise; a
            // tab that is already current is kept.
            _viewComponent.TabView.CurrentTab ??= _savedTab ?? HomeScreenMyStudioAndMyLikesTab.MyStudio;
            
            _signalBus.Subscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
        }

        public void Deactivate()
        {
            // Saving before clearing keeps the user's tab choice across a deactivate and activate
            // cycle.
            _savedTab = _viewComponent.TabView.CurrentTab;
            _viewComponent.IsLoadingModels = false;
            _viewComponent.TabView.CurrentTab = null;
            
            _signalBus.Unsubscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
        }

        /// <summary>
        /// Reads the state from the token service; the signal's own contents are not used.
        /// </summary>
        private void HandleLoginStateChanged(LoginStateChangedSignal evt)
        {
            _viewComponent.IsLoggedIn = _tokenService.IsLoggedIn;
        }

        private void HandleViewComponentLoginButtonPressed()
        {
            _loginDialogService.LoginInteractively();
        }
    }
}
