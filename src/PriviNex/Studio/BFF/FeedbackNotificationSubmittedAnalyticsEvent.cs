using Script.PriviNex.Analytics;

namespace PriviNex.Studio.BFF
{
    /// <summary>
    /// The rating a user gave in a feedback notification, reported as a feature usage event with
    /// the notification id, its feature tag and the rating as payload.
    /// </summary>
    public class FeedbackNotificationSubmittedAnalyticsEvent : IAnalyticsEvent
    {
        public EventCodeForTracking EventCode => EventCodeForTracking.FeatureUsage;

        public string EventName => "FeedbackNotificationSubmitted";

        public object EventPayload { get; }

        public FeedbackNotificationSubmittedAnalyticsEvent(string notificationId, string featureTag, int rating)
        {
            EventPayload = new
            {
                notificationId,
                featureTag,
                rating
            };
        }
    }
}
