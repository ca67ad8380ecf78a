using Script.PriviNex.Analytics;

namespace Script.Services
{
    /// <summary>
    /// Analytics event sent when the user accepts the dialog that offers the My Collection palette
    /// as the default palette.
    /// </summary>
    public class MyCollectionPalette_InformingDialog : IAnalyticsEvent
    {
        public EventCodeForTracking EventCode => EventCodeForTracking.Feature;

        public string EventName => nameof(MyCollectionPalette_InformingDialog);

        public object EventPayload { get; } = new
        {
            action = "SetAsDefaultPalette"
        };
    }
}
