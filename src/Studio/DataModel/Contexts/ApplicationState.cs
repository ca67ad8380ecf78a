namespace Studio.DataModel.Contexts
{
    /// <summary>
    /// State of the application at one moment, for performance reports.
    /// </summary>
    public class ApplicationState
    {
        public float AverageFramesPerSecond { get; set; }
        public string Version { get; set; }
        public string Mode { get; set; }
    }
}
