/*
 * Tracks which critical notification IDs have been dismissed, using an in-memory set. The Data
 * getter copies the set into an array, and the setter replaces the set with a new one built from
 * the array. A null array is treated as empty, and duplicate IDs collapse. Single IDs are queried
 * and changed through IsCriticalNotificationDismissed and SetCriticalNotificationDismissed.
 */
using System.Linq;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Studio.Application.Preferences
{
    [CreateAssetMenu(fileName = "CriticalNotificationPreferences", menuName = "Studio/Preferences/CriticalNotificationPreferences")]
    public class CriticalNotificationPreferences : ScriptableObject, ICriticalNotificationPreferences
    {
        public CriticalNotificationPreferencesData Data
        {
            get => new()
            {
                DismissedCriticalNotifications = _dismissedCriticalNotifications.ToArray(),
            };
            set => _dismissedCriticalNotifications = value.DismissedCriticalNotifications != null
                ? new System.Collections.Generic.HashSet<string>(value.DismissedCriticalNotifications)
                : new System.Collections.Generic.HashSet<string>();
        }

        public CriticalNotificationPreferencesData DefaultData => new() { DismissedCriticalNotifications = System.Array.Empty<string>() };
        public string Key => "Script.Preference.CriticalNotificationPreferences";

        /// <summary>
        /// Not marked for serialization, so its contents come only from the Data setter or from
        /// calls at run time; it starts out empty.
        /// </summary>
        System.Collections.Generic.HashSet<string> _dismissedCriticalNotifications = new();

        public bool IsCriticalNotificationDismissed(string notificationId)
        {
            // Uses the default string comparer, so matching is ordinal and case-sensitive.
            return _dismissedCriticalNotifications.Contains(notificationId);
        }

        public void SetCriticalNotificationDismissed(string notificationId, bool dismissed)
        {
            if (string.IsNullOrEmpty(notificationId))
            {
                throw new System.ArgumentException("Notification ID cannot be null or empty.", nameof(notificationId));
            }

            // Both branches are idempotent: adding an ID that is already present, or removing one
            // that is absent, leaves the set unchanged.
            if (dismissed)
            {
                _dismissedCriticalNotifications.Add(notificationId);
            }
            else
            {
                _dismissedCriticalNotifications.Remove(notificationId);
            }
        }
    }
}
