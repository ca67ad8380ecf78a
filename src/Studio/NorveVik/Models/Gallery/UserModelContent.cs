/*
 * One content block of a model: a type number, an uploaded image, text, a video URL and a
 * SortOrder.
 */
using Studio.NorveVik.Models.Gallery;

namespace Studio.NorveVik.Models.Gallery
{
    public class UserModelContent
    {
        public int ModelContentsId { get; set; }
        public int ContentType { get; set; }
        public UploadedFile ContentImage { get; set; }
        public string Description { get; set; }
        public string VideoURL { get; set; }
        public int SortOrder { get; set; }
    }
}
