/*
 * Metadata of one uploaded file: ids, name, extension, image width and height, file size, the
 * owning user id, metadata and code strings, and a URL.
 */
namespace Studio.NorveVik.Models.Gallery
{
    public class UploadedFile
    {
        public int FileId { get; set; }
        public int TypeCategory { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
        public int FileSize { get; set; }
        public int UserId { get; set; }
        public string MetaData { get; set; }
        public string SecretCode { get; set; }
        public string Url { get; set; }
    }
}
