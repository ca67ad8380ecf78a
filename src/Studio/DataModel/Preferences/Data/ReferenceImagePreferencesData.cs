using Studio.DataModel.Preferences.DataTypes;

namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of ReferenceImagePreferences, saved as one JSON text.
    /// </summary>
    public class ReferenceImagePreferencesData
    {
        public bool ShowLockExplanation { get; set; }
        public ReferenceImageSizeUnit SizeUnit { get; set; }
    }
}
