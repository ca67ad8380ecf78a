namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of HomeScreenTutorialBannerPreferences, saved as one JSON text.
    /// </summary>
    public class TutorialBannerPreferencesData
    {
        public bool ShowBanner { get; set; }
    }
}
