/*
 * Fills the about dialog view once, at construction, with the version string and early-access flag
 * read from the version service; the presenter keeps no reference to either afterwards.
 */
using Studio.Application.Services.Info;
using Studio.View.Dialogs;

namespace Studio.Presentation.UI.Presenters
{
    public class AboutDialogPresenter : IAboutDialogPresenter
    {
        public AboutDialogPresenter(IAboutDialogView view, IAppVersionService appVersionService)
        {
            view.Data = new IAboutDialogView.InitializationData()
            {
                Version = appVersionService.AppVersion.VersionString,
                IsEarlyAccess = appVersionService.IsEarlyAccess,
            };
        }
    }
}
