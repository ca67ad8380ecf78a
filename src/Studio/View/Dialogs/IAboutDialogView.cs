/*
 * Declares the about dialog view, which is given a version string and an early-access flag as its
 * data.
 */
using Studio.UI;

namespace Studio.View.Dialogs
{
    public interface IAboutDialogView : IView, IDataViewComponent<IAboutDialogView.InitializationData>
    {
        public struct InitializationData
        {
            public string Version { get; set; }
            public bool IsEarlyAccess { get; set; }
        }
    }
}
