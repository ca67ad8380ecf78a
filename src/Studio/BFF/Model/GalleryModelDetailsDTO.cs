/*
 * Extends the listed gallery model with part, lot and colour counts, a custom-part flag, an image
 * list and description content, read alongside the inherited members.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A gallery model with its details: counts, images and description.
    /// </summary>
    [DataContract(Name = "GalleryModelDetails")]
    public class GalleryModelDetailsDTO : GalleryModelDTO
    {
        [DataMember(Name = "partCount", EmitDefaultValue = false)]
        public int PartCount { get; set; }

        [DataMember(Name = "lotCount", EmitDefaultValue = false)]
        public int LotCount { get; set; }

        [DataMember(Name = "colorCount", EmitDefaultValue = false)]
        public int ColorCount { get; set; }

        [DataMember(Name = "hasCustomParts", EmitDefaultValue = false)]
        public bool HasCustomParts { get; set; }

        /// <summary>
        /// Images and DescriptionContents may be null when their keys are absent, so readers must
        /// allow for null as well as empty lists.
        /// </summary>
        [DataMember(Name = "images", EmitDefaultValue = true)]
        public List<MediaFileWithThumbnailDTO> Images { get; set; }

        [DataMember(Name = "descriptionContents", EmitDefaultValue = true)]
        public List<ContentItemDTO> DescriptionContents { get; set; }
    }
}
