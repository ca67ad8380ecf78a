namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    /// <summary>
    /// One decoration of a part: the image put on the named surface ("imageId:surfaceName" in a
    /// part's decoration attribute).
    /// </summary>
    public class LxfmlDecoration
    {
        public string imageId { get; set; }
        public string surfaceName { get; set; }
    }
}
