/*
 * Keeps a dismissed flag for each critical notification, keyed by a notification id string, inside
 * CriticalNotificationPreferencesData.
 */
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;

namespace Studio.Application.Preferences
{
    public interface ICriticalNotificationPreferences : IPreferences<CriticalNotificationPreferencesData>
    {
        bool IsCriticalNotificationDismissed(string notificationId);
        void SetCriticalNotificationDismissed(string notificationId, bool dismissed);
    }
}
