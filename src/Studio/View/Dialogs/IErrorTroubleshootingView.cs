/*
 * Declares an error troubleshooting dialog that raises a more-info event and a bool Submitted
 * event, and also exposes a bool result to await through AwaitResultAsync.
 */
using System;
using Zenject;
using Studio.UI;
using Cysharp.Threading.Tasks;

namespace Studio.View.Dialogs
{
    public interface IErrorTroubleshootingView : IView
    {
        event Action MoreInfoPressed;
        event Action<bool> Submitted;
        UniTask<bool> AwaitResultAsync();
        
        public class Factory : PlaceholderFactory<IErrorTroubleshootingView>
        {}
    }
}
