namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// The user agreed in the informing dialog to make My Collection the default palette.
    /// </summary>
    public class MyCollectionPalette_InformingDialog : IAnalyticsEvent
    {
        public EventCodeForTracking EventCode => EventCodeForTracking.FeatureUsage;

        public string EventName => "MyCollectionPalette_InformingDialog";

        public object EventPayload => null;
    }
}
