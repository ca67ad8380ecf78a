namespace Studio.Snowplow.Tracking
{
    /// <summary>
    /// Tracking configuration as the back end (or a local override) gives it: tracker namespace
    /// and id, the collector endpoint and the endpoint that tells whether tracking is allowed.
    /// </summary>
    public class StudioTrackingConfiguration : IConfiguration
    {
        public string ApplicationNamespace { get; }

        public string ApplicationId { get; }

        public string UnconsentedTrackingCollector { get; }

        public string AllowedCountriesCheckEndpoint { get; }

        public Environment Environment { get; }

        public StudioTrackingConfiguration(string applicationNamespace, string applicationId, Environment environment,
            string unconsentedTrackingCollector, string allowedCountriesCheckEndpoint)
        {
            ApplicationNamespace = applicationNamespace;
            ApplicationId = applicationId;
            Environment = environment;
            UnconsentedTrackingCollector = unconsentedTrackingCollector;
            AllowedCountriesCheckEndpoint = allowedCountriesCheckEndpoint;
        }
    }
}
