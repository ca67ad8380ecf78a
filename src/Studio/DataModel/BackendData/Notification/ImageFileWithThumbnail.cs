namespace Studio.DataModel.BackendData.Notification
{
    /// <summary>
    /// An image and its thumbnail.
    /// </summary>
    public class ImageFileWithThumbnail
    {
        public ImageFile Image { get; set; }
        public ImageFile Thumbnail { get; set; }
    }
}
