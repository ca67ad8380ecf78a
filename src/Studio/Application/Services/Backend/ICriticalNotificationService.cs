using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;

namespace Studio.Application.Services.Backend
{
    /// <summary>
    /// Loads the critical notifications that apply to this version and system, and remembers dismissed ones.
    /// </summary>
    public interface ICriticalNotificationService
    {
        UniTask<List<CriticalNotification>> LoadCriticalNotificationsAsync(CancellationToken cancellationToken = default);
        void DismissCriticalNotification(CriticalNotification notification);
    }
}
