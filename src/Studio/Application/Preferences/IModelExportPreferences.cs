/*
 * Holds the chosen LXFML export version as a typed preference.
 */
using Studio.DataModel.Export;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;

namespace Studio.Application.Preferences
{
    public interface IModelExportPreferences : IPreferences<ModelExportPreferencesData>
    {
        IPreference<LXFMLVersion> LXFMLExportVersion { get; }
    }
}
