/*
 * Shows a survey invitation window. On acceptance, it opens a survey link chosen by sign-in state
 * with the client version appended, and records the survey time in preferences. The optional
 * callback runs after either answer or a cancel.
 */
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.UI.Handler;

namespace Script.Services
{
    public class NPSService : INPSService
    {
        readonly Preferences _preferences;
        readonly IStudioVersionInfoService _studioVersionInfoService;
        readonly ILinkHandler _linkHandler;
        readonly IBffAccessTokenService _accessTokenService;
        /// <summary>
        /// {0} is the base URL and {1} the client version. For example, base "U" and version "2.3"
        /// give "U&amp;hv1=appVersionNo~2.3", so the base is expected to already carry a query
        /// string.
        /// </summary>
        const string k_NPSURLFormat = "{0}&hv1=appVersionNo~{1}";
        
        public NPSService(Preferences preferences, IStudioVersionInfoService studioVersionInfoService, ILinkHandler linkhandler, IBffAccessTokenService accessTokenService)
        {
            _preferences = preferences;
            _studioVersionInfoService = studioVersionInfoService;
            _linkHandler = linkhandler;
            _accessTokenService = accessTokenService;
        }

        public void ShowInvitation(System.Action callback = null)
        {
            var window = NPSSurveyInvitationWindow.Instantiate();
            window.onSubmit += isOkay =>
            {
                if (isOkay)
                {
                    var url = string.Format(
                        k_NPSURLFormat,
                        _accessTokenService.IsLoggedIn ? _preferences.NPSConfig.URLLogIn : _preferences.NPSConfig.URLLogOut,
                        _studioVersionInfoService.ClientVersionInfo.version
                    );
                    _linkHandler.OpenLink(url);
                    // The survey time is updated only when the invitation is accepted.
                    _preferences.NPSConfig.UpdateSurveyingDateTime();
                }
                // Runs for both a yes and a no answer, after the link is opened in the yes case.
                callback?.Invoke();
            };
            window.onCancel += () =>
            {
                callback?.Invoke();
            };
        }
    }
}
