namespace Script.Services.FPSReportingService
{
    /// <summary>
    /// Message template of the low-frame-rate log event. The FPS reporting services log with it
    /// and the analytics logger passes on only events with exactly this template.
    /// </summary>
    public static class FPSLogEvent
    {
        public const string Template = "{EventName} at {TimeSinceSessionStart} lasted {EventDurationMs} ms in {@ApplicationContext} {@Context}";
    }
}
