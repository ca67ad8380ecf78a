using Studio.DataModel.Export;

namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of ModelExportPreferences, saved as one JSON text.
    /// </summary>
    public class ModelExportPreferencesData
    {
        public LXFMLVersion LXFMLExportVersion { get; set; }
    }
}
