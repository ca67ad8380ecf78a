using Studio.Connectivity;

namespace Script.Supports
{
    /// <summary>
    /// Gives the connectivity code the user's snap-in switches from the editor configuration, read
    /// at each call so changes apply at once.
    /// </summary>
    public class ConnectivityPreferencesService : IConnectivityPreferences
    {
        private readonly Preferences _preferences;

        public ConnectivityPreferencesService(Preferences preferences)
        {
            _preferences = preferences;
        }

        public bool UseAxleSnapIn => _preferences.BelleMexConfig.UseAxleSnapIn;

        public bool UseAxlePinSnapIn => _preferences.BelleMexConfig.UseAxlePinSnapIn;
    }
}
