/*
 * Immutable FPS reporting settings: an initialization time threshold (default 6000) and a
 * temporary context lifetime (default 1000), both fixed at construction.
 */
namespace Studio.Application.Analytics.FPSReporting
{
    public class FPSReportingServiceConfig
    {
        public double InitializationTimeThreshold { get; }
        public int TemporaryContextLifetime { get; }

        public FPSReportingServiceConfig(
            double initializationTimeThreshold = 6000,
            int temporaryContextLifetime = 1000)
        {
            InitializationTimeThreshold = initializationTimeThreshold;
            TemporaryContextLifetime = temporaryContextLifetime;
        }
    }
}
