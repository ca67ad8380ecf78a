/*
 * Sends one analytics event that records the user's home screen show-on-start preference, at most
 * once per preference store. When Zenject initializes it, it reports only if this is not the first
 * run and no marker key exists yet. The marker is written before the event is sent, so a later
 * Initialize never reports again, even if sending fails.
 */
using Studio.Application.Preferences;
using Script.PriviNex.Analytics;
using Studio.PreferencesFramework;
using Zenject;

namespace Script.ActivityTracking.General
{
    public class ReportShowHomeScreenSettingOnce : IInitializable
    {
        /// <summary>
        /// The key is only checked for presence; the stored value is never compared on read.
        /// </summary>
        public const string ReportedEventPreferenceKeyName = "ReportedHomeScreenSettings";
        public const string ReportedEventStoredValue = "1";
    
        private readonly Preferences _preferences;
        private readonly IHomeScreenPreferences _homeScreenPreferences;
        private readonly IStudioAnalyticsService _studioAnalyticsService;
        private readonly IPreferenceReader _preferenceReader;
        private readonly IPreferenceWriter _preferenceWriter;
    
        public ReportShowHomeScreenSettingOnce(
            Preferences preferences,
            IHomeScreenPreferences homeScreenPreferences,
            IPreferenceReader preferenceReader,
            IPreferenceWriter preferenceWriter,
            IStudioAnalyticsService studioAnalyticsService)
        {
            _preferences = preferences;
            _homeScreenPreferences = homeScreenPreferences;
            _preferenceReader = preferenceReader;
            _preferenceWriter = preferenceWriter;
            _studioAnalyticsService = studioAnalyticsService;
        }
    
        public void Initialize()
        {
            if (!ShouldReportEvent()) return;
            // Writing the marker first means a repeated Initialize sees the key and returns early,
            // even if Report throws.
            _preferenceWriter.Write(ReportedEventPreferenceKeyName, ReportedEventStoredValue);
            Report(_homeScreenPreferences.ShowOnStart.Value);
        }

        public bool ShouldReportEvent()
        {
            // Both conditions must hold: a first run is skipped without writing the marker, so the
            // report happens on a later launch once the key is still absent.
            return !_preferences.BelleMexConfig.IsTheFirstRun
                   && _preferenceReader.Read(ReportedEventPreferenceKeyName) == null;
        }

        private void Report(bool showWelcomeScreenOnStart)
        {
            var analyticsEvent = new DisplayHomeScreenOnStartPreferenceEvent(showWelcomeScreenOnStart);
            _studioAnalyticsService.ReportAnalyticsEvent(analyticsEvent);
        }
    }
}
