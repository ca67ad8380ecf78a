namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of HomeScreenPreferences, saved as one JSON text.
    /// </summary>
    public class HomeScreenPreferencesData
    {
        public bool ShowOnStart { get; set; }
        public bool IsFirstLaunch { get; set; }
    }
}
