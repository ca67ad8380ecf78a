/*
 * Shows one backend critical notification and, if the user chooses to update from it, hands over
 * to the patcher. It also holds the flag that the initialization service reads and sets to skip
 * repeat connection error popups.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;
using Studio.Presentation.UI.Presenters;
using Studio.UI;

namespace Studio.Startup.Services
{
    public class StartupCriticalNotificationUIService : IStartupCriticalNotificationUIService
    {
        private readonly ICriticalNotificationPresenter.Factory _notificationControllerFactory;
        private readonly IPatcherService _patcherService;

        public bool HasShownConnectionErrorPopup { get; set; }

        public StartupCriticalNotificationUIService(ICriticalNotificationPresenter.Factory notificationControllerFactory, IPatcherService patcherService)

        {
            _notificationControllerFactory = notificationControllerFactory;
            _patcherService = patcherService;
        }

        public async UniTask ShowCriticalNotificationAsync(CriticalNotification notification, bool hasMoreNotifications, CancellationToken cancellationToken)
        {
            var presenter = _notificationControllerFactory.Create(new ICriticalNotificationPresenter.InitializationData
            {
                Notification = notification,
                HasMoreNotifications = hasMoreNotifications,
            });

            var isUpdate = false;
            // The handler only records the choice. The patcher starts after the view closes and
            // the token passes, and LaunchPatcherAndExit then throws OperationCanceledException
            // out of this method.
            presenter.UpdateRequested += () => isUpdate = true;

            await presenter.View.AwaitClose();

            cancellationToken.ThrowIfCancellationRequested();

            if (isUpdate)
                _patcherService.LaunchPatcherAndExit();
        }
    }
}
