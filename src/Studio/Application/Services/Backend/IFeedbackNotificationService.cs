using System;
using Studio.DataModel.BackendData;

namespace Studio.Application.Services.Backend
{
    /// <summary>
    /// Raises the feedback notification that is due and records the user's answer.
    /// </summary>
    public interface IFeedbackNotificationService
    {
        event Action<FeedbackNotification> NotificationReadyToShow;
        void HandleFeedbackNotificationConfirmed(FeedbackNotification notification, int rating);
        void HandleFeedbackNotificationDismissed(FeedbackNotification notification);
    }
}
