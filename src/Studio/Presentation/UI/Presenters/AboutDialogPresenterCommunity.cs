/*
 * Extends the about dialog presenter for a view that raises four link-click events. The base
 * constructor fills the version data first. Each event is then wired to look up a URL by key in
 * the external links service and hand it to the link handler. A key with no registered link is
 * logged as an error and nothing opens.
 */
using Studio.Application.Services.Backend;
using Studio.Application.Services.Info;
using Studio.UI.Handler;
using Studio.View.Dialogs;
using UnityEngine;

namespace Studio.Presentation.UI.Presenters
{
    public class AboutDialogPresenterCommunity : AboutDialogPresenter
    {
        private readonly ILinkHandler _linkHandler;
        private readonly IExternalLinksService _externalLinksService;

        public AboutDialogPresenterCommunity(
            IAboutDialogViewCommunity view,
            IAppVersionService appVersionService,
            ILinkHandler linkHandler,
            IExternalLinksService externalLinksService
        ) : base(view, appVersionService)
        {
            _linkHandler = linkHandler;
            _externalLinksService = externalLinksService;

            // These lambdas call an instance method, so they capture this presenter, and the
            // view's events keep it reachable for as long as the subscriptions exist.
            view.LDrawLinkClicked += () => { OpenLink(ExternalLinkKeyEnum.LDrawLink); };
            view.PovRayLinkClicked += () => { OpenLink(ExternalLinkKeyEnum.PovRayLink); };
            view.EyesightLinkClicked += () => { OpenLink(ExternalLinkKeyEnum.EyesightLink); };
            view.TermsOfServiceLinkClicked += () => { OpenLink(ExternalLinkKeyEnum.TermsOfServiceLinks); };
        }

        private void OpenLink(ExternalLinkKeyEnum linkKey)
        {
            if (!_externalLinksService.TryGetExternalLink(linkKey, out var link))
            {
                Debug.LogError("Failed to get external link for key: " + linkKey);
                return;
            }

            _linkHandler.OpenLink(link);
        }
    }
}
