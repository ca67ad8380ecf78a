namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of YesNoDialogDontShowAgainPreferences, saved as one JSON text.
    /// </summary>
    public class YesNoDialogDontShowAgainPreferencesData
    {
        public bool DontShowInstGeneratingSteps { get; set; }
        public bool DontShowInstReorderSortByOption { get; set; }
        public bool DontShowLEGOSetPaletteMessage { get; set; }
        public bool DontShowFirstTimeSignInMessage { get; set; }
        public bool DontShowAcceptNewSoftwareLicense218 { get; set; }
    }
}
