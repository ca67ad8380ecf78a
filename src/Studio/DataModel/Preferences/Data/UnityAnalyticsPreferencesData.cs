namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of UnityAnalyticsPreferences, saved as one JSON text.
    /// </summary>
    public class UnityAnalyticsPreferencesData
    {
        public bool IsOptedIn { get; set; }
        public bool HasDisplayedOptInDialog { get; set; }
        public bool HasPreviouslyTrackedData { get; set; }
    }
}
