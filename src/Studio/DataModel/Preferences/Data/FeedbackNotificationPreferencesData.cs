using System.Collections.Generic;

namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of FeedbackNotificationPreferences, saved as one JSON text.
    /// </summary>
    public class FeedbackNotificationPreferencesData
    {
        public string[] ConfirmedFeedbackNotifications { get; set; }
        public Dictionary<string, int> FeedbackNotificationDismissedCount { get; set; }
        public Dictionary<string, int> FeatureUsesForFeedbackNotification { get; set; }
    }
}
