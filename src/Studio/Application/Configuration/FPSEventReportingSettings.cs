/*
 * Holds two mutable settings with defaults: a cap of 10 reported events and a 30000 ms report
 * delay.
 */
using UnityEngine;

namespace Studio.Application.Configuration
{
    public class FPSEventReportingSettings
    {
        public int MaxReportedEvents { get; set; } = 10;
        public int DelayReportMilliSeconds { get; set; } = 30000;
        public FPSEventReportingSettings()
        {
            // No Op
        }
    }
}
