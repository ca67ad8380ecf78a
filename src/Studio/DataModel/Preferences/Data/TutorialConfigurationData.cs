namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of TutorialState, saved as one JSON text.
    /// </summary>
    public class TutorialConfigurationData
    {
        public bool CompletedSnailTutorial { get; set; }
    }
}
