namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of FloatingTooltipForGrabbingPartPreferences, saved as one JSON text.
    /// </summary>
    public class FloatingTooltipForGrabbingPartPreferencesData
    {
        public bool HasDismissedTooltip { get; set; }
    }
}
