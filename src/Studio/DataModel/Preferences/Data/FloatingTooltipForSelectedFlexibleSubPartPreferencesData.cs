namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of FloatingTooltipForSelectedFlexibleSubPartPreferences, saved as one JSON text.
    /// </summary>
    public class FloatingTooltipForSelectedFlexibleSubPartPreferencesData
    {
        public bool HasDismissedTooltip { get; set; }
    }
}
