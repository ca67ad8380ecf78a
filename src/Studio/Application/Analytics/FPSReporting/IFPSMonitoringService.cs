/*
 * Exposes the rolling average FPS, and events for when a low-FPS period starts and ends, each
 * carrying an FPS value and a time.
 */
using System;

namespace Studio.Application.Analytics.FPSReporting
{
    public interface IFPSMonitoringService
    {
        event Action<int, DateTime> LowFPSStartEvent;
        event Action<int, DateTime> LowFPSEndEvent;
        float AverageFPS { get; }
    }
}
