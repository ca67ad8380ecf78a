/*
 * Carries plain settable values for one featured entry: its title, label and button texts, a link,
 * the media type, address and size, and the display mode, with no logic.
 */
namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// An item featured on the home screen.
    /// </summary>
    public class FeaturedItem
    {
        public string Title { get; set; }
        public string LabelText { get; set; }
        public string ButtonText { get; set; }
        public string LinkUrl { get; set; }
        public FeaturedItemMediaType MediaType { get; set; }
        public string MediaUrl { get; set; }
        public int MediaWidth { get; set; }
        public int MediaHeight { get; set; }
        public FeaturedItemDisplayMode DisplayMode { get; set; }
    }
}
