/*
 * Keeps three pieces of feedback-notification state in memory: the set of confirmed notification
 * IDs, a count of how often each notification was dismissed, and a feature-use count for each
 * notification. The Data getter returns copies of all three collections, and the setter rebuilds
 * all three, treating any null collection as empty. The getter and setter methods each read or
 * write a single entry by notification ID. Each setter rejects a null or empty ID with an
 * ArgumentException.
 */
using System;
using System.Linq;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using System.Collections.Generic;

namespace Studio.Application.Preferences
{
    [UnityEngine.CreateAssetMenu(fileName = "FeedbackNotificationPreferences", menuName = "Studio/Preferences/FeedbackNotificationPreferences")]
    public class FeedbackNotificationPreferences : UnityEngine.ScriptableObject, IFeedbackNotificationPreferences
    {
        public FeedbackNotificationPreferencesData Data
        {
            // The array and both dictionaries are new copies, so changing the returned data does
            // not alter the state held here.
            get => new()
            {
                ConfirmedFeedbackNotifications = _confirmedFeedbackNotifications.ToArray(),
                FeedbackNotificationDismissedCount = new Dictionary<string, int>(_feedbackNotificationDismissedCount),
                FeatureUsesForFeedbackNotification = new Dictionary<string, int>(_featureUsesForFeedbackNotification)
            };
            set
            {
                // A null collection in the incoming data clears that part of the state rather than
                // keeping the previous values.
                _confirmedFeedbackNotifications = value.ConfirmedFeedbackNotifications != null
                    ? new System.Collections.Generic.HashSet<string>(value.ConfirmedFeedbackNotifications)
                    : new System.Collections.Generic.HashSet<string>();
                _feedbackNotificationDismissedCount = value.FeedbackNotificationDismissedCount != null
                    ? new Dictionary<string, int>(value.FeedbackNotificationDismissedCount)
                    : new Dictionary<string, int>();
                _featureUsesForFeedbackNotification = value.FeatureUsesForFeedbackNotification != null
                    ? new Dictionary<string, int>(value.FeatureUsesForFeedbackNotification)
                    : new Dictionary<string, int>();
            }
        }

        public FeedbackNotificationPreferencesData DefaultData => new()
        {
            ConfirmedFeedbackNotifications = Array.Empty<string>(),
            FeedbackNotificationDismissedCount = new Dictionary<string, int>(),
            FeatureUsesForFeedbackNotification = new Dictionary<string, int>()
        };
        public string Key => "Script.Preference.FeedbackNotificationPreferences";

        System.Collections.Generic.HashSet<string> _confirmedFeedbackNotifications = new();
        /// <summary>
        /// Absent keys read as 0 through the getters below, so a notification that has never been
        /// recorded counts as dismissed zero times.
        /// </summary>
        Dictionary<string, int> _feedbackNotificationDismissedCount = new();

        Dictionary<string, int> _featureUsesForFeedbackNotification = new();

        public bool IsFeedbackNotificationConfirmed(string notificationId)
        {
            return _confirmedFeedbackNotifications.Contains(notificationId);
        }

        public void SetFeedbackNotificationConfirmed(string notificationId, bool confirmed)
        {
            if (string.IsNullOrEmpty(notificationId))
            {
                throw new System.ArgumentException("Notification ID cannot be null or empty.", nameof(notificationId));
            }

            if (confirmed)
            {
                _confirmedFeedbackNotifications.Add(notificationId);
            }
            else
            {
                _confirmedFeedbackNotifications.Remove(notificationId);
            }
        }

        public int GetTimesFeedbackNotificationDismissed(string notificationId)
        {
            // The '!' only silences nullable analysis. An unknown ID yields 0, while a null ID
            // makes the dictionary lookup throw ArgumentNullException rather than the
            // ArgumentException used by the setters.
            return _feedbackNotificationDismissedCount!.GetValueOrDefault(notificationId, 0);
        }

        public void SetTimesFeedbackNotificationDismissed(string notificationId, int value)
        {
            if (string.IsNullOrEmpty(notificationId))
            {
                throw new System.ArgumentException("Notification ID cannot be null or empty.", nameof(notificationId));
            }
            // Stores the value exactly as given and overwrites any earlier count, so incrementing
            // is the caller's job: read the count, add one, and write it back.
            _feedbackNotificationDismissedCount![notificationId] = value;
        }
        public int GetFeatureUsesForFeedbackNotification(string notificationId)
        {
            // Same lookup rules as GetTimesFeedbackNotificationDismissed: unknown IDs give 0.
            return _featureUsesForFeedbackNotification!.GetValueOrDefault(notificationId, 0);
        }
        public void SetFeatureUsesForFeedbackNotification(string notificationId, int value)
        {
            if (string.IsNullOrEmpty(notificationId))
            {
                throw new System.ArgumentException("Notification ID cannot be null or empty.", nameof(notificationId));
            }
            // Overwrites without any range check, in the same way as the dismissal counter.
            _featureUsesForFeedbackNotification![notificationId] = value;
        }
    }
}
