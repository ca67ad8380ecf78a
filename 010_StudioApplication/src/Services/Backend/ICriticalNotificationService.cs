using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Preferences;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Application.Exceptions;
using Studio.Application.Mapping;
using Studio.Application.Services.Info;
using Studio.Common.Client;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;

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
