namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of BasePlatePreferences, saved as one JSON text.
    /// </summary>
    public class BasePlatePreferencesData
    {
        public bool IsHidden { get; set; }
        public bool IsAutoSized { get; set; }
        public int ManualStudSizeX { get; set; }
        public int ManualStudSizeZ { get; set; }
    }
}
