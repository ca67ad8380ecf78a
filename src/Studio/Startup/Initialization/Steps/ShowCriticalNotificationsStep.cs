/*
 * Waits for the list of notifications that a provider step yields, then shows them in list order,
 * awaiting each before showing the next. The step is not critical, needs an internet connection
 * and is marked for the initial initialization.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Studio.Startup.Services;

namespace Studio.Startup.Initialization.Steps
{
    /// <summary>
    /// Shows the critical notifications that LoadCriticalNotificationsStep loaded, one after the
    /// other, each waiting until the user closes it.
    /// </summary>
    public class ShowCriticalNotificationsStep : IInitializationStep
    {
        private readonly IInitializationStepWithResult<List<CriticalNotification>> _notificationsProvider;
        private readonly IStartupCriticalNotificationUIService _criticalNotificationUIService;

        public bool IsCritical => false;
        public bool RequiresInternetConnection => true;
        public OptionalFeature? RequiredFeature => null;
        public InitializationType InitializationType => InitializationType.Initial;

        public ShowCriticalNotificationsStep(
            IInitializationStepWithResult<List<CriticalNotification>> notificationsProvider,
            IStartupCriticalNotificationUIService criticalNotificationUIService)
        {
            _notificationsProvider = notificationsProvider;
            _criticalNotificationUIService = criticalNotificationUIService;
        }

        public async UniTask ExecuteAsync(CancellationToken cancellationToken, IProgress<BasicProgressData> progress = null)
        {
            // This step depends on the provider's result. The await takes no token, so
            // cancellation is checked only after it returns.
            var notifications = await _notificationsProvider.AwaitResultAsync();
            cancellationToken.ThrowIfCancellationRequested();

            // An empty list shows nothing and the step ends at once.
            for (var i = 0; i < notifications.Count; i++)
            {
                // The flag is true for every notification but the last; with three it passes true,
                // true, false, so it tells whether more follow.
                await _criticalNotificationUIService.ShowCriticalNotificationAsync(notifications[i], i < notifications.Count - 1, cancellationToken);
            }
        }
    }
}
