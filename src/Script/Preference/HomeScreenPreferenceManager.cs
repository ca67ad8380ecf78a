/*
 * Preference manager for the home screen settings. It adds only one step to the base manager: on
 * Dispose it clears IsFirstLaunch by reading the data, changing it and assigning it back through
 * the Data setter. The change is made before base.Dispose runs.
 */
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Studio.PreferencesFramework.Migration;

namespace Script.Preference
{
    public class HomeScreenPreferenceManager : PreferenceManager<HomeScreenPreferencesData>
    {
        public HomeScreenPreferenceManager(IPreferenceReader preferenceReader, IPreferenceWriter preferenceWriter, IPreferenceSerializer preferenceSerializer, IPreferences<HomeScreenPreferencesData> preferences, IPreferenceMigrator<HomeScreenPreferencesData> migrator = null) : base(preferenceReader, preferenceWriter, preferenceSerializer, preferences, migrator)
        {

        }

        public override void Dispose()
        {
            var data = Preferences.Data;
            data.IsFirstLaunch = false;
            Preferences.Data = data;
            base.Dispose();
        }
    }
}
