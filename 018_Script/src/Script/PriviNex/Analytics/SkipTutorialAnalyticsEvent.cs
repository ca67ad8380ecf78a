namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// The user skipped the tutorial; the event carries no payload.
    /// </summary>
    public class SkipTutorialAnalyticsEvent : IAnalyticsEvent
    {
        public EventCodeForTracking EventCode => EventCodeForTracking.FeatureUsage;

        public string EventName => "SkipTutorial";

        public object EventPayload => null;
    }
}
