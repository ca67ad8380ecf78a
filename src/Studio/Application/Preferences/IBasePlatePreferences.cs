/*
 * Stores base plate settings: whether it is hidden, an auto-size switch, and manual stud counts
 * along X and Z.
 */
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;

namespace Studio.Application.Preferences
{
    public interface IBasePlatePreferences : IPreferences<BasePlatePreferencesData>
    {
        IPreference<bool> IsHidden { get; }
        IPreference<bool> IsAutoSized { get; }
        IPreference<int> ManualStudSizeX { get; }
        IPreference<int> ManualStudSizeZ { get; }
    }
}
