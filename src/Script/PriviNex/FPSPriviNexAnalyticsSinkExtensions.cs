using Serilog;
using Serilog.Configuration;
using Studio.Application.Configuration;
using Studio.NorveVik.API;

namespace Script.PriviNex
{
    public static class FPSPriviNexAnalyticsSinkExtensions
    {
        /// <summary>
        /// Writes the logger's events to the analytics API; the caller filters them down to the FPS
        /// events.
        /// </summary>
        public static LoggerConfiguration FPSPriviNexAnalyticsSink(this LoggerSinkConfiguration sinkConfiguration, IAnalyticsAPI analyticsAPI, FPSEventReportingSettings settings)
        {
            return sinkConfiguration.Sink(new FPSPriviNexAnalyticsSink(analyticsAPI, settings));
        }
    }
}
