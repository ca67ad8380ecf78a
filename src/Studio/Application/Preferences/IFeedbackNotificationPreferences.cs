/*
 * Keeps three values for each feedback notification id: whether it was confirmed, how many times
 * it was dismissed, and a feature-use count.
 */
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;

namespace Studio.Application.Preferences
{
    public interface IFeedbackNotificationPreferences : IPreferences<FeedbackNotificationPreferencesData>
    {
        bool IsFeedbackNotificationConfirmed(string notificationId);
        void SetFeedbackNotificationConfirmed(string notificationId, bool confirmed);

        /// <summary>
        /// No increment method is declared, so a caller raises a count by getting the value and
        /// then setting it.
        /// </summary>
        int GetTimesFeedbackNotificationDismissed(string notificationId);
        void SetTimesFeedbackNotificationDismissed(string notificationId, int value);

        int GetFeatureUsesForFeedbackNotification(string notificationId);
        void SetFeatureUsesForFeedbackNotification(string notificationId, int value);
    }
}
