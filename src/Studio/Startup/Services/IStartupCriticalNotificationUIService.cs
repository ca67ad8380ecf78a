/*
 * Declares a cancellable async call that shows one critical notification and is told whether more
 * follow, plus a settable flag for the connection-error popup.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;

namespace Studio.Startup.Services
{
    public interface IStartupCriticalNotificationUIService
    {
        bool HasShownConnectionErrorPopup { get; set; }

        UniTask ShowCriticalNotificationAsync(CriticalNotification notification, bool hasMoreNotifications, CancellationToken cancellationToken);
    }
}
