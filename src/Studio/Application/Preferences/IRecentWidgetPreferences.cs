/*
 * Stores the recent widget's width, height, X and Y position, and hidden flag as typed
 * preferences.
 */
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;

namespace Studio.Application.Preferences
{
    public interface IRecentWidgetPreferences : IPreferences<RecentWidgetPreferencesData>
    {
        IPreference<int> Width { get; }
        IPreference<int> Height { get; }
        IPreference<int> PosX { get; }
        IPreference<int> PosY { get; }
        IPreference<bool> IsHidden { get; }
    }
}
