/*
 * Shows the toolbar's sign-in area in one of two forms: a sign-in panel when no user is logged in,
 * or the user name with an avatar fetched through an IWebCache of textures.
 * LoginStateChangedSignal only raises m_isNeedToUpdate, and the next Update rebuilds the area, so
 * a burst of signals leads to one refresh per frame. Sign-in and sign-out clicks and menu
 * selections are forwarded to MenuHandler.Current. Start wires the handlers and does the first
 * refresh; OnDestroy unsubscribes, cancels any avatar load and clears the texture cache.
 */
using IMyCollectionPartsPaletteService = Script.Services.IMyCollectionPartsPaletteService;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using System.Threading;
using System.Threading.Tasks;
using Studio.Application.Signals;
using Studio.Presentation.Services;
using Zenject;
using Zenject.Internal;

using Script.PriviNex.Analytics;
using UnityEngine;

public class Toolbar_LogIntoPriviNex : MonoBehaviour {
    /// <summary>
    /// Static reference to the last instance that ran Start.
    /// </summary>
    public static Toolbar_LogIntoPriviNex Current;
    private IBffLoginDialogService _loginDialogService;
    private IBffAccessTokenService _tokenService;
    private IMyCollectionPartsPaletteService _myCollectionPartsPaletteService;
    private IStudioAnalyticsService _studioAnalyticsService;
    private LazyInject<IThirdPartyServicesStatusService> _thirdPartyServicesStatusService;
    private SignalBus _signalBus;
    private IWebCache<Texture2D> _textureCache;

    public Transform logIntoPriviNexTr;

    public SBButton m_Button_SignIn;
    public SBButton m_Button_SignOut;
    
    [SerializeField] private UILabel _usernameLabel;
    [SerializeField] private UITexture _avatarTexture;
    [SerializeField] private Texture2D _defaultAvatarTexture;
    
    /// <summary>
    /// Set by the login signal and consumed by Update, which clears it before refreshing.
    /// </summary>
    private bool m_isNeedToUpdate;

    /// <summary>
    /// Belongs to the avatar load started by the latest UpdateLoginButton call; replacing it
    /// cancels the older load.
    /// </summary>
    private CancellationTokenSource _currentLoginUpdateCancellationToken;

    public VoidDelegate OnShow;
    public delegate void VoidDelegate();
    public Transform userNameTr;

    private void OnClickLogIntoPriviNex() {
        MenuHandler.Current.HandleLogIn();
        
        // Raised after a sign-in click once HandleLogIn has returned; when null, nothing else
        // happens.
        if (OnShow != null) {
            OnShow();
        }
    }

    private void OnClickLogOut() {
        if (MenuHandler.Current != null) {
            MenuHandler.Current.HandleLogOut();
        }
    }

    private void OnMenuItemSelected(SBMenuItem item) {
        if (MenuHandler.Current != null) {
            // Menu text is trimmed before it is passed on, so whitespace around item labels does
            // not matter.
            MenuHandler.Current.handleMenuSelection(item.OriginalText.Trim());
        }
    }

    private void UpdateLoginButton() {
        // Each refresh cancels and disposes the previous source before creating a new one, so only
        // the newest avatar request may set the texture.
        _currentLoginUpdateCancellationToken?.Cancel();
        _currentLoginUpdateCancellationToken?.Dispose();
        var cts = _currentLoginUpdateCancellationToken = new CancellationTokenSource();

        if (_tokenService.IsLoggedIn) {
            // The name is shown at once while the avatar loads; Forget lets the load run without
            // this method waiting for it.
            _usernameLabel.text = _tokenService.LoggedInUser.Username;
            var loggedInUser = _tokenService.LoggedInUser;
            UpdateAvatarAsync(loggedInUser.AvatarUrl, cts).Forget();
            
            this.logIntoPriviNexTr.gameObject.SetActive(false);
            this.userNameTr.gameObject.SetActive(true);
        }
        else {
            this.userNameTr.gameObject.SetActive(false);
            this.logIntoPriviNexTr.gameObject.SetActive(true);
            // The default avatar is restored here, and the load cancelled above can no longer
            // replace it.
            _avatarTexture.mainTexture = _defaultAvatarTexture;
        }
    }
    
    private async UniTask UpdateAvatarAsync(string avatarURL, CancellationTokenSource cts) {
        var textureRef = await _textureCache.GetOrDownload(avatarURL);
        // Cancellation is checked after the download, so a result for an outdated request is
        // dropped by throwing instead of overwriting a newer avatar.
        if (cts.IsCancellationRequested) {
            throw new TaskCanceledException();
        }
        
        // A null result keeps the texture that is currently shown.
        if (textureRef == null) {
            return;
        }
        
        _avatarTexture.mainTexture = textureRef;
    }

    private void Update() {
        // The flag is cleared before refreshing, so a signal raised during the refresh triggers
        // another one on the next frame.
        if (m_isNeedToUpdate) {
            m_isNeedToUpdate = false;
            UpdateLoginButton();
        }
    }

    private void OnLoginStateChanged(LoginStateChangedSignal signal) {
        m_isNeedToUpdate = true;
    }

    private void OnDestroy() {
        _signalBus.Unsubscribe<LoginStateChangedSignal>(OnLoginStateChanged);

        _currentLoginUpdateCancellationToken?.Cancel();
        _currentLoginUpdateCancellationToken?.Dispose();
        _currentLoginUpdateCancellationToken = null;
        _textureCache.ClearCache();
    }

    private void Start() {
        EventDelegate.Add(m_Button_SignIn.onClick, OnClickLogIntoPriviNex);
        EventDelegate.Add(m_Button_SignOut.onClick, OnClickLogOut);
        _signalBus.Subscribe<LoginStateChangedSignal>(OnLoginStateChanged);
        
        Current = this;

        // The first refresh runs directly, since no login signal is needed to show the state at
        // start.
        UpdateLoginButton();
    }
    
    [Inject]
    public void Init(IBffAccessTokenService tokenService,
        IBffLoginDialogService loginDialogService,
        IStudioAnalyticsService studioAnalyticsService,
        LazyInject<IThirdPartyServicesStatusService> thirdPartyServicesStatusService,
        IMyCollectionPartsPaletteService myCollectionPartsPaletteService,
        SignalBus signalBus,
        IWebCache<Texture2D> textureCache) {
        _tokenService = tokenService;
        _loginDialogService = loginDialogService;
        _studioAnalyticsService = studioAnalyticsService;
        _thirdPartyServicesStatusService = thirdPartyServicesStatusService;
        _myCollectionPartsPaletteService = myCollectionPartsPaletteService;
        _signalBus = signalBus;
        _textureCache = textureCache;
    }
}
