namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// The building palette made active, reported as a feature usage with the palette's name.
    /// </summary>
    public class ActiveBuildingPaletteAnalyticsEvent : IAnalyticsEvent
    {
        public EventCodeForTracking EventCode => EventCodeForTracking.FeatureUsage;

        public string EventName => "ActiveBuildingPalette";

        public object EventPayload { get; }

        public ActiveBuildingPaletteAnalyticsEvent(string paletteName)
        {
            EventPayload = new { paletteName };
        }
    }
}
