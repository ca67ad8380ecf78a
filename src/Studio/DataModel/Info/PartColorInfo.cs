namespace Studio.DataModel.Info
{
    /// <summary>
    /// Element data of one part in one color, as read from the part info table.
    /// </summary>
    public class PartColorInfo
    {
        public string ElementId { get; set; }
        public string BLItemNo { get; set; }
        public string BLColorCode { get; set; }
        public string Weight { get; set; }
    }
}
