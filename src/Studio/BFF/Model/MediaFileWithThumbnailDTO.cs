/*
 * Pairs a full media file with its thumbnail, both MediaFileDTO, and either may be null after
 * reading.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// An image and its thumbnail.
    /// </summary>
    [DataContract(Name = "MediaFileWithThumbnail")]
    public class MediaFileWithThumbnailDTO
    {
        [DataMember(Name = "mediaFile", EmitDefaultValue = true)]
        public MediaFileDTO MediaFile { get; set; }

        [DataMember(Name = "thumbnail", EmitDefaultValue = true)]
        public MediaFileDTO Thumbnail { get; set; }
    }
}
