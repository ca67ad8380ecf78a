namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of RecentWidgetPreferences, saved as one JSON text.
    /// </summary>
    public class RecentWidgetPreferencesData
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int PosX { get; set; }
        public int PosY { get; set; }
        public bool IsHidden { get; set; }
    }
}
