/*
 * Declares the debug info dialog, which a Zenject factory builds from a version, a branch name and
 * a commit identifier.
 */
using Zenject;
using Studio.UI;

namespace Studio.View.Dialogs
{
    public interface IDebugInfoDialogView : IView
    {
        public struct InitializationData
        {
            public string Version { get; set; }
            public string BranchName { get; set; }
            public string CommitId { get; set; }
        }
        
        public class Factory : PlaceholderFactory<InitializationData, IDebugInfoDialogView>
        {
        }
    }
}
