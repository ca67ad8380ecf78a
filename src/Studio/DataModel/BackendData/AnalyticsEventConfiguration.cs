namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// Whether one analytics event may be sent.
    /// </summary>
    public class AnalyticsEventConfiguration
    {
        public string Name { get; set; }
        public bool IsEnabled { get; set; }
    }
}
