using Script.PriviNex.Analytics;

namespace Studio.Application.Tutorial
{
    /// <summary>
    /// Reported when the user skips the tutorial; it carries no payload.
    /// </summary>
    public class SkipTutorialAnalyticsEvent : IAnalyticsEvent
    {
        public EventCodeForTracking EventCode => EventCodeForTracking.Feature;

        public string EventName => "SkipTutorial";

        public object EventPayload => null;
    }
}
