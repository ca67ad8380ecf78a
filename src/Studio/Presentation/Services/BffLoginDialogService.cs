/*
 * Runs an interactive sign-in for the user: an optional first-time notice, then a browser-based
 * login through the login service, then a dialog for each outcome. The public entry points are
 * fire-and-forget. LoginInteractively starts the async chain with Forget, and DoLoggedInAction
 * skips the chain when the access-token service already reports a logged-in session. The login
 * loop retries at the user's request after a timeout or a generic failure. After the user confirms
 * account linking, it retries with the refresh token carried in the previous result. A single
 * CancellationTokenSource is kept: each new login or refresh call cancels and replaces the
 * previous one, and Dispose cancels the last.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.Application.Preferences;
using Studio.UI.Handler;
using Studio.View.Dialogs;
using Zenject;

namespace Studio.Presentation.Services
{
    public class BffLoginDialogService : IBffLoginDialogService, IDisposable
    {
        /// <summary>
        /// Static dialog contents shared by every instance of the service; dialogs are created from
        /// these through the injected factories.
        /// </summary>
        public static readonly IOkayDialog.InitializationData MaintenanceMessageData = new IOkayDialog.InitializationData
        {
            Title = "Maintenance Time",
            Content = "Login to PriviNex is temporary unavailable due to server maintenance. Please try it later."
        };
        
        public static readonly IOkayDialogWithCheckbox.InitializationData SignInSuccessMessageData = new IOkayDialogWithCheckbox.InitializationData
        {
            Title = "Sign in successful",
            Content = "You’ve successfully signed in with your LEGO® Account.\n",
            CheckboxText = "Stay signed in",
            OkayButtonText = "Close",
            IsChecked = false,
        };
        public static readonly IOkayDialog.InitializationData SignInAgeGateMessageData = new IOkayDialog.InitializationData
        {
            Title = "PriviNex® Studio™ is for grown-ups",
            Content = "Unfortunately, you’re not old enough to sign in.",
            OkayButtonText = "Close",
        };
        public static readonly IYesNoDialog.InitializationData ConfirmPriviNexAccountLinkingProcessMessageData =
            new IYesNoDialog.InitializationData
            {
                Title = "Complete sign in process",
                Content = "Once you have created your profile please click “Confirm” below.",
                NoButtonText = "Cancel",
                YesButtonText = "Confirm",
            };
        public static readonly IYesNoDialog.InitializationData SignInFailedMessageData = new IYesNoDialog.InitializationData
        {
            Title = "Sign in failed",
            Content = "Something went wrong. Please try again.",
            NoButtonText = "Cancel",
            YesButtonText = "Continue",
        };
        public static readonly IYesNoDialog.InitializationData SignInFailedDueToTimeoutMessageData = new IYesNoDialog.InitializationData
        {
            Title = "Session timed out",
            Content = "Your session has timed out due to inactivity. Please follow the steps in the web browser.",
            NoButtonText = "Cancel",
            YesButtonText = "Continue",
        };

        /// <summary>
        /// Built per call because the help link is only known at runtime. The URL is spliced into a
        /// rich-text anchor, so when the constructor lookup failed the anchor is still emitted with
        /// an empty target.
        /// </summary>
        public static IOkayDialogWithCheckbox.InitializationData CreateFirstTimeSignInMessageData(string helpPageUrl)
        {
            return new IOkayDialogWithCheckbox.InitializationData()
            {
                Title = "LEGO® Account sign in required",
                Content = "A new window will open in your web browser. Please follow the steps to sign in.\n\n<a href=\"" + helpPageUrl + "\"><color=#40a0ff>Learn more</color></a>",
                CheckboxText = "Don't show again",
                OkayButtonText = "Continue",
                IsChecked = false,
            };
        }

        private readonly ILinkHandler _linkHandler;
        private readonly IBffLoginService _accountLoginService;
        private readonly IBffAccessTokenService _bffAccessTokenService;
        private readonly IYesNoDialogDontShowAgainPreferences _yesNoDialogDontShowAgainPreferences;
        private readonly IOkayDialog.Factory _okayDialogFactory;
        private readonly IYesNoDialog.Factory _yesNoDialogFactory;
        private readonly IOkayDialogWithCheckbox.Factory _okayDialogWithCheckboxFactory;

        /// <summary>
        /// Stays empty unless the external-links lookup in the constructor finds the sign-in help
        /// link.
        /// </summary>
        private readonly string _accountSignInHelpPageURL = string.Empty;

        /// <summary>
        /// Owned by this service and replaced by RefreshCancellationToken for every login or
        /// refresh request, so only the latest request holds a live token.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public BffLoginDialogService(
            ILinkHandler linkhandler,
            IBffLoginService accountLoginService,
            IBffAccessTokenService bffAccessTokenService,
            IExternalLinksService externalLinksService,
            IYesNoDialogDontShowAgainPreferences yesNoDialogDontShowAgainPreferences,
            IOkayDialog.Factory okayDialogFactory,
            IYesNoDialog.Factory yesNoDialogFactory,
            IOkayDialogWithCheckbox.Factory okayDialogWithCheckboxFactory)
        {
            _linkHandler = linkhandler;
            _accountLoginService = accountLoginService;
            _bffAccessTokenService = bffAccessTokenService;
            _yesNoDialogDontShowAgainPreferences = yesNoDialogDontShowAgainPreferences;

            _okayDialogFactory = okayDialogFactory;
            _yesNoDialogFactory = yesNoDialogFactory;
            _okayDialogWithCheckboxFactory = okayDialogWithCheckboxFactory;

            // The lookup runs once at construction, so a link that becomes available later is not
            // picked up by this instance.
            if (externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.Header_Account_Sign_In, 
                    out var accountSignInHelpPageURL))
            {
                _accountSignInHelpPageURL = accountSignInHelpPageURL;
            }
        }

        /// <summary>
        /// Returns immediately, and the callbacks fire later from the async chain. Both callbacks
        /// are optional, and each normal exit of the chain invokes exactly one of them.
        /// </summary>
        public void LoginInteractively(Action loginSuccessCallback = null, Action loginCancelCallback = null)
        {
            LoginInteractivelyAsync(loginSuccessCallback, loginCancelCallback).Forget();
        }

        private async UniTaskVoid LoginInteractivelyAsync(Action loginSuccessCallback = null, Action loginCancelCallback = null)
        {
            // The notice is shown only while the don't-show preference is false. Pressing okay
            // with the checkbox ticked sets that preference, so later calls go straight to the
            // browser login.
            if (!_yesNoDialogDontShowAgainPreferences.DontShowFirstTimeSignInMessage.Value)
            {
                var loginInfoConfirmResult =
                    await _okayDialogWithCheckboxFactory.Create(CreateFirstTimeSignInMessageData(_accountSignInHelpPageURL)).AwaitResultAsync();
                if (loginInfoConfirmResult.IsOkay == false)
                {
                    loginCancelCallback?.Invoke();
                    return;
                }

                // The checkbox is honoured only on okay, because a non-okay result has already
                // returned through the cancel path.
                if (loginInfoConfirmResult.IsChecked)
                {
                    _yesNoDialogDontShowAgainPreferences.DontShowFirstTimeSignInMessage.Value = true;
                }
            }
                
            // Forgotten rather than awaited, so this method finishes as soon as the login loop has
            // started.
            LoginAsync(loginSuccessCallback, loginCancelCallback).Forget();
        }

        /// <summary>
        /// The same action doubles as the success callback, so it runs either right away or after a
        /// successful interactive sign-in.
        /// </summary>
        public void DoLoggedInAction(Action loggedInAction = null, Action loginCancelCallback = null)
        {
            if (_bffAccessTokenService.IsLoggedIn)
            {
                loggedInAction?.Invoke();
            }
            else
            {
                LoginInteractively(loggedInAction, loginCancelCallback);
            }
        }

        /// <summary>
        /// Each pass handles one LoginResult. A result injected by the account-link branch is used
        /// instead of starting a new browser login, and clearing it straight away makes the
        /// following pass log in afresh. Statuses are checked in the order Success, Canceled,
        /// Timeout, AccountLinkRequired, AgeGateFailed, and any other status falls through to the
        /// generic failure dialog.
        /// </summary>
        private async UniTaskVoid LoginAsync(Action loginSuccessCallback, Action loginCancelCallback)
        {
            LoginResult? previousLoginResult = null;
            while (true)
            {
                var result = previousLoginResult ?? 
                    await LoginAsync();
                previousLoginResult = null; 

                if (result.Status == LoginStatus.Success)
                {
                    var loginSuccessResult =
                        await _okayDialogWithCheckboxFactory.Create(SignInSuccessMessageData).AwaitResultAsync();
                    // The token is saved only when the user closes with okay and leaves "stay
                    // signed in" ticked; the success callback runs in either case.
                    if (loginSuccessResult.IsOkay && loginSuccessResult.IsChecked)
                    {
                        _bffAccessTokenService.SaveLoginToken();
                    }
                    
                    loginSuccessCallback?.Invoke();
                    return;
                }

                if (result.Status == LoginStatus.Canceled)
                {
                    loginCancelCallback?.Invoke();
                    return;
                }

                if (result.Status == LoginStatus.Timeout)
                {
                    // Yes restarts the loop, and because no previous result is set it performs a
                    // new browser login.
                    var isRetry = await _yesNoDialogFactory.Create(SignInFailedDueToTimeoutMessageData).AwaitResultAsync();
                    if (isRetry)
                        continue;

                    loginCancelCallback?.Invoke();
                    return;
                }

                if (result.Status == LoginStatus.AccountLinkRequired)
                {
                    var okayToLinkProcess =
                        await _yesNoDialogFactory.Create(ConfirmPriviNexAccountLinkingProcessMessageData).AwaitResultAsync();
                    if (okayToLinkProcess == false)
                    {
                        loginCancelCallback?.Invoke();
                        return;
                    }

                    // This cancels any browser login still in flight before the refresh call
                    // starts. The refresh result is fed back into the loop, so a success, another
                    // link request or a failure is handled by the same branches as a browser
                    // login.
                    var cancellationToken = RefreshCancellationToken();
                    previousLoginResult = await _bffAccessTokenService.LoginWithRefreshTokenAsync(
                        result.RefreshTokenForRetry, cancellationToken);
                    
                    continue;
                }

                if (result.Status == LoginStatus.AgeGateFailed)
                {
                    // The age-gate dialog is created without awaiting its result, so the cancel
                    // callback runs while that dialog is still open.
                    _okayDialogFactory.Create(SignInAgeGateMessageData);
                    loginCancelCallback?.Invoke();
                    return;
                }

                // No leaves the loop through break and reaches the cancel callback below it; yes
                // repeats the browser login.
                var isRetryLogin = 
                    await _yesNoDialogFactory.Create(SignInFailedMessageData).AwaitResultAsync();
                if (isRetryLogin == false)
                {
                    break;
                }
            }
            
            loginCancelCallback?.Invoke();
        }

        /// <summary>
        /// Passes the link handler's OpenLink so the login service can open pages itself, with a
        /// five-minute limit and a token that the next request or Dispose cancels.
        /// </summary>
        private async UniTask<LoginResult> LoginAsync()
        {
            var cancellationToken = RefreshCancellationToken();
            return await _accountLoginService.LoginAsync(
                _linkHandler.OpenLink,
                TimeSpan.FromMinutes(5),
                cancellationToken);
        }

        /// <summary>
        /// Cancels and disposes the previous source before creating a new one, so at most one login
        /// or refresh call holds a live token. For example, if a second sign-in chain reaches this
        /// point while the first is still waiting on the browser, the first chain's token is
        /// cancelled.
        /// </summary>
        private CancellationToken RefreshCancellationToken()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
            return _cancellationTokenSource.Token;
        }

        /// <summary>
        /// Cancels whatever request is in flight. Setting the field to null turns a repeated
        /// Dispose, or a later refresh, into a no-op on the old source.
        /// </summary>
        public void Dispose()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }
    }
}
