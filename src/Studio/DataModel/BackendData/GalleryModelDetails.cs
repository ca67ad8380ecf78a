/*
 * Adds part, lot and color counts, a custom-parts flag, the image list and the description
 * contents to a gallery entry; both lists stay null until assigned.
 */
using System.Collections.Generic;
using Studio.DataModel.BackendData.Notification;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A gallery model with its full details.
    /// </summary>
    public class GalleryModelDetails : GalleryModel
    {
        public int PartCount { get; set; }
        public int LotCount { get; set; }
        public int ColorCount { get; set; }
        public bool HasCustomParts { get; set; }
        public List<ImageFileWithThumbnail> Images { get; set; }
        public List<ContentItem> DescriptionContents { get; set; }
    }
}
