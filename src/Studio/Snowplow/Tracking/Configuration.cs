namespace Studio.Snowplow.Tracking
{
    /// <summary>
    /// Selects which kind of setup the configuration targets; only two values exist.
    /// </summary>
    public enum Environment
    {
        Local,
        Production
    }

    public interface IConfiguration
    {
        /// <summary>
        /// Schema
        /// https://docs.snowplowanalytics.com/docs/understanding-tracking-design/understanding-schemas-and-validation/
        /// </summary>
        string ApplicationNamespace { get; }
        
        /// <summary>
        /// Best to make unique per application and platform.
        /// </summary>
        string ApplicationId { get; }
        
        /// <summary>
        /// Endpoint for tracking events as they should be captured for any consented user AND when consent is unknown
        /// </summary>
        string UnconsentedTrackingCollector { get; }

        /// <summary>
        /// Endpoint that for checking if a specific country is subject to GDPR restrictions.  Example:  /api/country/code/au
        /// </summary>
        string AllowedCountriesCheckEndpoint { get; }

        /// <summary>
        /// Reported by the configuration alongside the collector and consent endpoints.
        /// </summary>
        Environment Environment { get; }
    }
}
