namespace Studio.DataModel.BackendData.Notification
{
    /// <summary>
    /// An image file on the back end.
    /// </summary>
    public class ImageFile
    {
        public string Name { get; set; }
        public string Extension { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public long Size { get; set; }
        public string Url { get; set; }
    }
}
