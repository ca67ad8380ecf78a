namespace Studio.Snowplow.Tracking.Data
{
    /// <summary>
    /// Ids of the UI tabs. The main build tab is 0; the other tabs open their windows one overlay
    /// layer up, so an id doubles as the overlay depth (0 or not 0) a window is placed at.
    /// </summary>
    public static class Ui_TabID
    {
        public const int LDRAW_2_INS = 1;
    }
}
