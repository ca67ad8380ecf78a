namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// Sent once per logging interval while a visible reference image is in the model; carries the interval length.
    /// </summary>
    public class WorkWithReferenceImageAnalyticsEvent : IAnalyticsEvent
    {
        public EventCodeForTracking EventCode => EventCodeForTracking.FeatureUsage;

        public string EventName => "WorkWithReferenceImage";

        public object EventPayload { get; }

        public WorkWithReferenceImageAnalyticsEvent(int loggingIntervalSeconds)
        {
            EventPayload = new { loggingIntervalSeconds };
        }
    }
}
