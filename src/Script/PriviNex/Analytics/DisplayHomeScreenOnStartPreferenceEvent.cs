namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// The user's "show the home screen on start" setting, reported once.
    /// </summary>
    public class DisplayHomeScreenOnStartPreferenceEvent : IAnalyticsEvent
    {
        public EventCodeForTracking EventCode => EventCodeForTracking.FeatureUsage;

        public string EventName => "DisplayHomeScreenOnStartPreference";

        public object EventPayload { get; }

        public DisplayHomeScreenOnStartPreferenceEvent(bool showHomeScreenOnStart)
        {
            EventPayload = new { showHomeScreenOnStart };
        }
    }
}
