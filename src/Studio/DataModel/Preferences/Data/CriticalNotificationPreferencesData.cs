namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of CriticalNotificationPreferences, saved as one JSON text.
    /// </summary>
    public class CriticalNotificationPreferencesData
    {
        public string[] DismissedCriticalNotifications { get; set; }
    }
}
