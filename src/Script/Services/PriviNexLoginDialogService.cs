/*
 * Drives the login dialog: it opens a single dialog, runs the login when the user submits, and
 * routes the result to success callbacks, an error dialog or the dialog's Error state. The flow is
 * Submitted, then LoginAsync, which checks service availability and then calls the login service.
 * Success sets _didSucceed, and closes the dialog when auto-close was requested. Success callbacks
 * only run from the Closed handler, which also resets all per-dialog state, so callers are
 * notified once the dialog is gone. DoLoggedInAction runs its action at once when already logged
 * in and otherwise defers it to a successful login.
 */
using LoginStatus = Studio.Application.Services.Backend.LoginStatus;
using IOkayDialog = Studio.View.Dialogs.IOkayDialog;
using LoginResult = Studio.Application.Services.Backend.LoginResult;
using System;
using PriviNex.Studio.DRAVILIX;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Script.UI_Script.Toolkit.Views;
using Zenject;

namespace Script.Services
{
    public class PriviNexLoginDialogService : IPriviNexLoginDialogService
    {
        private readonly IPriviNexLoginService _loginService;
        private readonly ILoginDialog.Factory _dialogFactory;
        private readonly ISaveLoginInfoService _saveLoginInfoService;
        private readonly IStudioAnalyticsService _analyticsService;
        private readonly IOkayDialog.Factory _okayDialogFactory;
        private readonly IURLOpener _urlOpener;
        private readonly IExternalLinksService _externalLinksService;
        private readonly IThirdPartyServicesStatusService _thirdPartyServicesStatusService;

        /// <summary>
        /// Non-null exactly while a dialog is open; it serves as the single-instance guard and is
        /// cleared in LoginDialog_Closed.
        /// </summary>
        private ILoginDialog _loginDialogInstance;
        /// <summary>
        /// Multicast delegates that collect callbacks from every ShowLogin call made while one
        /// dialog is open; both are reset to null when the dialog closes.
        /// </summary>
        private Action _loginSuccessCallback;
        private Action _loginCancelCallback;

        /// <summary>
        /// Set only after a successful login, and read in LoginDialog_Closed to decide whether
        /// success callbacks run.
        /// </summary>
        private bool _didSucceed;
        /// <summary>
        /// When true, a successful login closes the dialog by itself. Otherwise it stays open in
        /// Success state and the callbacks wait until the user closes it.
        /// </summary>
        private bool _autoClose;
        
        #region MessageData
        /// <summary>
        /// Shared, read-only message definitions for the error and maintenance dialogs created in
        /// LoginAsync and HandleLoginError.
        /// </summary>
        public static readonly IOkayDialog.InitializationData MaintenanceMessageData = new()
        {
            Title = "Maintenance Time",
            Content = "Login to PriviNex is temporary unavailable due to server maintenance. Please try it later."
        };
        
        public static readonly IOkayDialog.InitializationData BetaErrorMessageData = new()
        {
            Title = "Error",
            Content = "Your account has not been approved for beta service.\r\nIf this is a mistake, please contact support@company.example"
        };

        public static readonly IOkayDialog.InitializationData TimeoutMessageData = new()
        {
            Title = "Timeout",
            Content = "Login to PriviNex timed out. This could be an one time issue or a connection issue.\r\nPlease try again."
        };

        public static readonly IOkayDialog.InitializationData PasswordResetMessageData = new()
        {
            Title = "Error",
            Content = "Password reset required. \nPlease proceed with the process on the PriviNex webpage."
        };

        public static readonly IOkayDialog.InitializationData AccountRecoveryMessageData = new()
        {
            Title = "Error",
            Content = "Account recovery required. \nPlease proceed with the process on the PriviNex webpage."
        };
        
        public static readonly IOkayDialog.InitializationData DeviceBlockedMessageData = new()
        {
            Title = "Error", Content = "Device blocked."
        };
        #endregion

        public PriviNexLoginDialogService(IPriviNexLoginService loginService, ILoginDialog.Factory dialogFactory,
            ISaveLoginInfoService saveLoginInfoService, IStudioAnalyticsService analyticsService,
            IOkayDialog.Factory okayDialogFactory, IURLOpener urlOpener, IExternalLinksService externalLinksService,
            IThirdPartyServicesStatusService thirdPartyServicesStatusService)
        {
            _loginService = loginService;
            _dialogFactory = dialogFactory;
            _saveLoginInfoService = saveLoginInfoService;
            _analyticsService = analyticsService;
            _okayDialogFactory = okayDialogFactory;
            _urlOpener = urlOpener;
            _externalLinksService = externalLinksService;
            _thirdPartyServicesStatusService = thirdPartyServicesStatusService;
        }

        public void ShowLogin(Action loginSuccessCallback = null, Action loginCancelCallback = null, bool autoClose = false)
        {
            // Callbacks are added before the open check, so a second caller while a dialog is
            // already open is still notified. Adding null leaves the delegate unchanged.
            _loginSuccessCallback += loginSuccessCallback;
            _loginCancelCallback += loginCancelCallback;

            if (_loginDialogInstance != null)
            {
                return;
            }
            
            // Only the call that actually opens the dialog decides auto-close; later calls cannot
            // change it.
            _autoClose = autoClose;

            var loginInfo = new ILoginDialog.LoginInfo();
            // Saved credentials pre-fill the form and tick StayLoggedIn, so submitting keeps them
            // saved.
            if (_saveLoginInfoService.GetSavedLoginInfo(out string username, out string password))
            {
                loginInfo.Username = username;
                loginInfo.Password = password;
                loginInfo.StayLoggedIn = true;
            }

            _loginDialogInstance = _dialogFactory.Create(loginInfo);

            _loginDialogInstance.Submitted += LoginDialog_Submitted;
            _loginDialogInstance.Cancelled += LoginDialog_Cancelled;
            _loginDialogInstance.Closed += LoginDialog_Closed;
        }

        public void DoLoggedInAction(Action loggedInAction = null, Action loginCancelCallback = null)
        {
            if (!_loginService.IsLoggedIn)
            {
                // Auto-close is forced, so the action runs right after a successful login without
                // the user having to close the dialog.
                ShowLogin(loggedInAction, loginCancelCallback, true);
            }
            else
            {
                loggedInAction?.Invoke();
            }
        }

        private void LoginDialog_Closed()
        {
            // Makes a repeated Closed event a no-op once the state has been reset.
            if (_loginDialogInstance == null)
            {
                return;
            }

            if (_didSucceed)
            {
                _loginSuccessCallback?.Invoke();
            }

            _loginDialogInstance = null;
            _loginCancelCallback = null;
            _loginSuccessCallback = null;
            _didSucceed = false;
            _autoClose = false;
        }

        private void LoginDialog_Cancelled()
        {
            // Cancel callbacks run here but stay registered until LoginDialog_Closed clears them.
            _loginCancelCallback?.Invoke();
        }

        private void LoginDialog_Submitted(ILoginDialog.LoginInfo loginInfo)
        {
            // The dialog shows progress while the login runs; Forget starts the task without
            // awaiting it, so this handler returns at once.
            _loginDialogInstance.State = ILoginDialog.StateType.InProgress;

            LoginAsync(loginInfo.Username, loginInfo.Password, loginInfo.StayLoggedIn).Forget();
        }
        
        private async UniTask LoginAsync(string username, string password, bool remember)
        {
            // Availability is checked before credentials are sent. On maintenance the dialog
            // closes with _didSucceed still false, so no success callback runs.
            if (!await _thirdPartyServicesStatusService.IsPriviNexServiceAvailableAsync())
            {
                _okayDialogFactory.Create(MaintenanceMessageData);
                
                _loginDialogInstance?.Close();
                return;
            }
            
            LoginResult response = await _loginService.LoginAsync(username, password);

            if (response.Status == LoginStatus.Success)
            {
                if (remember)
                {
                    // Credentials are stored only after a successful login, never for a failed
                    // attempt.
                    _saveLoginInfoService.SaveLoginInfo(username, password);
                }

                _analyticsService.ReportLogIn(true);
                _loginDialogInstance.State = ILoginDialog.StateType.Success;
                _didSucceed = true;
                
                // Without auto-close the dialog stays open in Success state, and the callbacks
                // fire only when the user closes it.
                if (_autoClose)
                {
                    _loginDialogInstance.Close();
                }
            }
            else
            {
                HandleLoginError(response);
            }
        }
        
        private void HandleLoginError(LoginResult response)
        {
            // Statuses with a message dialog also close the login dialog, which ends the attempt
            // without success callbacks. Any other status, such as InvalidParameter,
            // AlreadyLoggingIn or Undefined, keeps the dialog open in Error state so the user can
            // retry.
            switch (response.Status)
            {
                case LoginStatus.InvalidAccountForBetaService:
                    _okayDialogFactory.Create(BetaErrorMessageData);
                    
                    _loginDialogInstance?.Close();
                    break;
                case LoginStatus.Timeout:
                    _okayDialogFactory.Create(TimeoutMessageData);
                    
                    _loginDialogInstance?.Close();
                    break;
                case LoginStatus.PasswordReset:
                    // The web page opens only if the user confirms and a link is configured for
                    // the key; otherwise the message just closes.
                    _okayDialogFactory.Create(PasswordResetMessageData).Submitted += value =>
                    {
                        if (value && _externalLinksService.TryGetExternalLink(
                                ExternalLinkKeyEnum.PriviNex_User_ForgotPassword, out string url))
                        {
                            _urlOpener.OpenURL(url);
                        }
                    };

                    _loginDialogInstance?.Close();
                    break;
                case LoginStatus.AccountRecovery:
                    _okayDialogFactory.Create(AccountRecoveryMessageData).Submitted += value =>
                    {
                        if (value && _externalLinksService.TryGetExternalLink(
                                ExternalLinkKeyEnum.PriviNex_User_AccountRecovery, out string url))
                        {
                            _urlOpener.OpenURL(url);
                        }
                    };

                    _loginDialogInstance?.Close();
                    break;
                case LoginStatus.BlockedMachine:
                    _okayDialogFactory.Create(DeviceBlockedMessageData);
                    
                    _loginDialogInstance?.Close();
                    break;
                default:
                    // The dialog may already have been closed while the login was awaited, so its
                    // state is set only if it still exists.
                    if (_loginDialogInstance != null)
                    {
                        _loginDialogInstance.State = ILoginDialog.StateType.Error;
                    }
                    break;
            }
        }
    }
}
