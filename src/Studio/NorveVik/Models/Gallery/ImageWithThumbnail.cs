using Studio.NorveVik.Models.Gallery;

namespace Studio.NorveVik.Models.Gallery
{
    /// <summary>
    /// Either file may be null if the service omits it.
    /// </summary>
    public class ImageWithThumbnail
    {
        public UploadedFile Image { get; set; }
        public UploadedFile Thumbnail { get; set; }
    }
}
