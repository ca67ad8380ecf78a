/*
 * Contract for a presenter that its factory builds from InitializationData, which pairs a critical
 * notification with whether more notifications follow. It exposes the popup view and raises
 * UpdateRequested.
 */
using System;
using Studio.DataModel.BackendData;
using Studio.View.Dialogs;
using Zenject;

namespace Studio.Presentation.UI.Presenters
{
    public interface ICriticalNotificationPresenter
    {
        ICriticalNotificationPopupView View { get; }

        event Action UpdateRequested;

        public struct InitializationData
        {
            public CriticalNotification Notification { get; set; }
            public bool HasMoreNotifications { get; set; }
        }   
        
        public class Factory : PlaceholderFactory<InitializationData, ICriticalNotificationPresenter> { }
    }
}
