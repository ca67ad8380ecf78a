namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// A reference image was added to the model; the event carries no payload.
    /// </summary>
    public class AddReferenceImageAnalyticsEvent : IAnalyticsEvent
    {
        public EventCodeForTracking EventCode => EventCodeForTracking.FeatureUsage;

        public string EventName => "AddReferenceImage";

        public object EventPayload => null;
    }
}
