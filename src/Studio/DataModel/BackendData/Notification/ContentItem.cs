using Studio.DataModel.BackendData;

namespace Studio.DataModel.BackendData.Notification
{
    /// <summary>
    /// One block of rich content: HTML text, a media file or an external link, as ContentType says.
    /// </summary>
    public class ContentItem
    {
        public ContentItemType ContentType { get; set; }
        public string HTMLText { get; set; }
        public ImageFile MediaFile { get; set; }
        public string ExternalLinkUrl { get; set; }
    }
}
