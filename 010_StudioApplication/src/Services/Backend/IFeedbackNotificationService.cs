using StudioFeatureTag = Script.Supports.StudioFeatureTag;
using System;
using System.Collections.Generic;
using System.Linq;
using PriviNex.Studio.BFF;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Studio.Application.Preferences;
using Studio.Application.Services.Info;
using Studio.Application.Signals;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Zenject;
using static Studio.Application.Mapping.BFFModelExtension;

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
