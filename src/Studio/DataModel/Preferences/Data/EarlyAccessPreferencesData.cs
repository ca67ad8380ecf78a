namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of EarlyAccessPreferences, saved as one JSON text.
    /// </summary>
    public class EarlyAccessPreferencesData
    {
        public bool ShowFeedbackBanner { get; set; }
    }
}
