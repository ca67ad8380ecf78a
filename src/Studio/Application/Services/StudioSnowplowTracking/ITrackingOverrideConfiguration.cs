namespace Studio.Application.Services.StudioSnowplowTracking
{
    /// <summary>
    /// Developer overrides of the tracking configuration (bound in the editor only): whether they
    /// apply, whether events go to a local test collector, and another collector endpoint.
    /// </summary>
    public interface ITrackingOverrideConfiguration
    {
        bool Enable { get; }
        bool EnableLocalSnowplowMicroTesting { get; }

        /// <summary>Empty to keep the back end's collector endpoint.</summary>
        string SnowplowCollectorEndpoint { get; }
    }
}
