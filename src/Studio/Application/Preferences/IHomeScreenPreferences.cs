/*
 * Holds whether the home screen shows on start and whether this is the first launch.
 */
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;

namespace Studio.Application.Preferences
{
    public interface IHomeScreenPreferences : IPreferences<HomeScreenPreferencesData>
    {
        IPreference<bool> ShowOnStart { get; }
        IPreference<bool> IsFirstLaunch { get; }
    }
}
