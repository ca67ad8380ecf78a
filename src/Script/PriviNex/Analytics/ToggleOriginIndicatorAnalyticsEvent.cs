namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// The origin indicator was switched on or off in the appearance preferences.
    /// </summary>
    public class ToggleOriginIndicatorAnalyticsEvent : IAnalyticsEvent
    {
        public EventCodeForTracking EventCode => EventCodeForTracking.FeatureUsage;

        public string EventName => "ToggleOriginIndicator";

        public object EventPayload { get; }

        public ToggleOriginIndicatorAnalyticsEvent(bool showOriginIndicator)
        {
            EventPayload = new { showOriginIndicator };
        }
    }
}
