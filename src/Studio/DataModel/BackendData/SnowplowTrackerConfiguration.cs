namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// Settings of the event tracker.
    /// </summary>
    public class SnowplowTrackerConfiguration
    {
        public string ApplicationId { get; set; }
        public string ApplicationNamespace { get; set; }
        public string UnconsentedTrackingCollectorEndpoint { get; set; }
    }
}
