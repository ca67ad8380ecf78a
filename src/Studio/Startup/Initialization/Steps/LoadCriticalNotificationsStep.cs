/*
 * Loads critical notifications through the notification service as a non-critical step of initial
 * startup and exposes the resulting list as the step's result. The service's task is returned
 * directly without an async wrapper, so this step adds no work of its own around the call.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.Startup.Initialization;

namespace Studio.Startup.Initialization.Steps
{
    public class LoadCriticalNotificationsStep : InitializationStepWithResult<List<CriticalNotification>>
    {
        private readonly ICriticalNotificationService _notificationService;

        protected override bool ShouldWaitForResult => false;
        public override bool IsCritical => false;
        public override bool RequiresInternetConnection => false;
        public override Application.Configuration.OptionalFeature? RequiredFeature => default;
        public override InitializationType InitializationType => InitializationType.Initial;

        public LoadCriticalNotificationsStep(ICriticalNotificationService notificationService)
        {
            _notificationService = notificationService;
        }

        protected override UniTask<List<CriticalNotification>> ExecuteWithResultAsync(System.Threading.CancellationToken cancellationToken)
        {
            // The cancellation token is passed on unchanged, so cancelling startup reaches the
            // service call.
            return _notificationService.LoadCriticalNotificationsAsync(cancellationToken);
        }
    }
}
