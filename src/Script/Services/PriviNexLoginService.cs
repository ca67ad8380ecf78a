/*
 * Keeps the logged-in user and performs login and logout through AccountAPI, firing
 * LoginStateChangedSignal after each change. Login turns the numeric return code into a
 * LoginStatus. Initialize restores the user from session settings and subscribes to
 * SessionIdChanged. When the session id changes while someone is logged in, the service logs out
 * without forgetting saved credentials and logs in again with them. Logout clears the user and
 * requests a fresh session id from GalleryAPI.
 */
using LoginStatus = Studio.Application.Services.Backend.LoginStatus;
using LoginResult = Studio.Application.Services.Backend.LoginResult;
using System;
using System.Threading;
using PriviNex.Studio.DRAVILIX;
using Cysharp.Threading.Tasks;
using Studio.Application.Mapping;
using Studio.Application.Signals;
using Studio.NorveVik;
using Studio.NorveVik.Models.Account;
using Studio.NorveVik.Settings;
using Studio.DataModel.BackendData;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    public class PriviNexLoginService : IPriviNexLoginService, IInitializable, IDisposable
    {
        private readonly AccountAPI _accountAPI;
        private readonly GalleryAPI _galleryAPI;
        private readonly SignalBus _signalBus;
        private readonly ISaveLoginInfoService _saveLoginInfoService;
        private readonly ISessionSettings _sessionSettings;
        /// <summary>
        /// Protects the check-and-set of _isLoggingIn, so concurrent LoginAsync calls get
        /// AlreadyLoggingIn instead of a second request.
        /// </summary>
        private readonly object _loginMutex = new object();
        
        /// <summary>
        /// Also read by OnSessionIdChanged and Logout, which do nothing while a login is running.
        /// </summary>
        private bool _isLoggingIn;

        public static PriviNexLoginService Instance { get; private set; }
        public User LoggedInUser { get; private set; }

        public bool IsLoggedIn => LoggedInUser != null;

        public PriviNexLoginService(AccountAPI accountAPI, GalleryAPI galleryAPI, ISessionSettings sessionSettings,
            ISaveLoginInfoService saveLoginInfoService, SignalBus signalBus)
        {
            _accountAPI = accountAPI;
            _galleryAPI = galleryAPI;
            _sessionSettings = sessionSettings;
            _saveLoginInfoService = saveLoginInfoService;
            _signalBus = signalBus;
            Instance = this;
        }

        public async UniTask<LoginResult> LoginAsync(string username, string password, string machineID = null)
        {
            // The lock covers only the flag check and update, and it is released before the first
            // await.
            Monitor.Enter(_loginMutex);
            if (_isLoggingIn)
            {
                Monitor.Exit(_loginMutex);
                return new LoginResult(LoginStatus.AlreadyLoggingIn);
            }
            _isLoggingIn = true;
            Monitor.Exit(_loginMutex);

            try
            {
                if (machineID == null)
                {
                    // With no explicit id, the device identifier reported by Unity's SystemInfo is
                    // sent.
                    machineID = SystemInfo.deviceUniqueIdentifier;
                }

                if (string.IsNullOrEmpty(username))
                {
                    // An empty username returns before any network call; the finally block still
                    // clears the flag.
                    return new LoginResult(LoginStatus.InvalidParameter);
                }

                LoginResponse response = await _accountAPI.LoginAsync(username, password, machineID);
                
                // A null response or user leaves LoggedInUser null, so a failed login also clears
                // any previous user, and the signal fires in either case.
                LoggedInUser = response?.User?.MapToDataModel();

                NotifyLoginStateChanged();

                // A null response maps from -1 to Undefined. For example, code 14 gives Timeout
                // and -25 gives PasswordReset.
                return new LoginResult(MapStatus(response?.ReturnCode ?? -1), LoggedInUser);
            }
            finally 
            {
                _isLoggingIn = false;
            }
        }

        private static LoginStatus MapStatus(int status)
        {
            return status switch
            {
                0 => LoginStatus.Success,
                14 => LoginStatus.Timeout,
                -98 => LoginStatus.InvalidAccountForBetaService,
                -25 => LoginStatus.PasswordReset,
                -26 => LoginStatus.AccountRecovery,
                -27 => LoginStatus.BlockedMachine,
                _ => LoginStatus.Undefined
            };
        }

        public async UniTask Logout()
        {
            await Logout(true);
        }

        private void OnSessionIdChanged()
        {
            // Ignored when nobody is logged in or a login is already running.
            if (IsLoggedIn && !_isLoggingIn)
            {
                LogoutThenLogin().Forget();
            }
        }

        private async UniTask LogoutThenLogin()
        {
            // forget is false so the saved credentials remain for the login that follows.
            await Logout(false);
            if (_saveLoginInfoService.GetSavedLoginInfo(out string username, out string password))
            {
                await LoginAsync(username, password);
            }
        }

        private async UniTask Logout(bool forget)
        {
            // Nothing to do when logged out; during a login the state is left alone.
            if (!IsLoggedIn || _isLoggingIn)
            {
                return;
            }

            if (forget)
            {
                _saveLoginInfoService.ForgetLoginInfo();
            }

            _sessionSettings.LoggedInUser = null;
            // The user is cleared before SessionId is assigned. If these assignments raise
            // SessionIdChanged, OnSessionIdChanged sees IsLoggedIn false and does nothing.
            LoggedInUser = null;
            _sessionSettings.SessionId = String.Empty;
            _sessionSettings.SessionId = await _galleryAPI.GetSessionIdAsync();

            NotifyLoginStateChanged();
        }

        private void NotifyLoginStateChanged()
        {
            _signalBus.Fire(new LoginStateChangedSignal()
            {
                LoggedInUser = LoggedInUser
            });
        }

        public void Initialize()
        {
            // Restores the user kept in session settings, so IsLoggedIn can be true before any
            // LoginAsync call.
            LoggedInUser = _sessionSettings.LoggedInUser?.MapToDataModel();
            _sessionSettings.SessionIdChanged += OnSessionIdChanged;
        }

        public void Dispose()
        {
            Instance = null;
            // Unsubscribes so a disposed service no longer reacts to session id changes.
            _sessionSettings.SessionIdChanged -= OnSessionIdChanged;
        }
    }
}
