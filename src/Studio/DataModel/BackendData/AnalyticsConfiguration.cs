namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// Analytics settings from the back end.
    /// </summary>
    public class AnalyticsConfiguration
    {
        public bool IsEnabled { get; set; }
        public string ClientIpAddress { get; set; }
        public AnalyticsEventConfiguration[] AnalyticsEventConfigurations { get; set; }
    }
}
