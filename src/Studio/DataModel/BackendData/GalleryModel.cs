/*
 * Plain settable values for one gallery entry: id and name, category, creator, view, download,
 * like and comment counters, dates, images and flags, with no behavior of its own.
 */
using System;
using Studio.DataModel.BackendData.Notification;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A model of the online gallery.
    /// </summary>
    public class GalleryModel
    {
        public int ModelId { get; set; }
        public string ModelName { get; set; }
        public GalleryCategory Category { get; set; }
        public User Creator { get; set; }
        public int ViewCount { get; set; }
        public int DownloadCount { get; set; }
        public int LikeCount { get; set; }
        public int CommentCount { get; set; }
        public DateTime CreationDate { get; set; }
        /// <summary>
        /// PublishDate may hold no value, unlike CreationDate and ModifiedDate, and IsPublished is
        /// a separate flag that nothing here keeps in step with it.
        /// </summary>
        public DateTime? PublishDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public ImageFile MainImage { get; set; }
        public ImageFile MainThumbnail { get; set; }
        public bool IsDownloadable { get; set; }
        public bool IsPartsListAvailable { get; set; }
        public bool IsForcedPrivate { get; set; }
        public bool IsPublished { get; set; }
        public bool IsModelLiked { get; set; }
    }
}
