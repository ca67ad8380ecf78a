/*
 * Describes one gallery model as listed: id and name, its creator, view and social counts, three
 * dates, main image and thumbnail, and four status flags; GalleryModelDetailsDTO extends it with
 * more.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A gallery model as listed.
    /// </summary>
    [DataContract(Name = "GalleryModel")]
    public class GalleryModelDTO
    {
        /// <summary>
        /// Category is a nullable enum, so a missing value stays null instead of falling back to
        /// the enum's zero value.
        /// </summary>
        [DataMember(Name = "category", EmitDefaultValue = true)]
        public GalleryCategoryDTO? Category { get; set; }

        /// <summary>
        /// ModelId, like the four counts below, is skipped when zero, so a reader gets 0 for a
        /// missing key.
        /// </summary>
        [DataMember(Name = "modelId", EmitDefaultValue = false)]
        public int ModelId { get; set; }

        [DataMember(Name = "modelName", EmitDefaultValue = true)]
        public string ModelName { get; set; }

        [DataMember(Name = "creator", EmitDefaultValue = true)]
        public PriviNexUserDTO Creator { get; set; }

        [DataMember(Name = "viewCount", EmitDefaultValue = false)]
        public int ViewCount { get; set; }

        [DataMember(Name = "downloadCount", EmitDefaultValue = false)]
        public int DownloadCount { get; set; }

        [DataMember(Name = "likeCount", EmitDefaultValue = false)]
        public int LikeCount { get; set; }

        [DataMember(Name = "commentCount", EmitDefaultValue = false)]
        public int CommentCount { get; set; }

        /// <summary>
        /// CreationDate and ModifiedDate are plain DateTime and skipped at their default, while
        /// PublishDate is nullable and stays null when the service sends no publish date.
        /// </summary>
        [DataMember(Name = "creationDate", EmitDefaultValue = false)]
        public DateTime CreationDate { get; set; }

        [DataMember(Name = "publishDate", EmitDefaultValue = true)]
        public DateTime? PublishDate { get; set; }

        [DataMember(Name = "modifiedDate", EmitDefaultValue = false)]
        public DateTime ModifiedDate { get; set; }

        [DataMember(Name = "mainImage", EmitDefaultValue = true)]
        public MediaFileDTO MainImage { get; set; }

        [DataMember(Name = "mainThumbnail", EmitDefaultValue = true)]
        public MediaFileDTO MainThumbnail { get; set; }

        /// <summary>
        /// The four flags are left out when false, so a reader treats a missing flag as false.
        /// </summary>
        [DataMember(Name = "isDownloadable", EmitDefaultValue = false)]
        public bool IsDownloadable { get; set; }

        [DataMember(Name = "isPartsListAvailable", EmitDefaultValue = false)]
        public bool IsPartsListAvailable { get; set; }

        [DataMember(Name = "isForcedPrivate", EmitDefaultValue = false)]
        public bool IsForcedPrivate { get; set; }

        [DataMember(Name = "isPublished", EmitDefaultValue = false)]
        public bool IsPublished { get; set; }
    }
}
