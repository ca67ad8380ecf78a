/*
 * Describes one media file by name, extension, media type, pixel width and height, byte size and
 * URL.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A media file: name, type, size in bytes, pixel size and URL.
    /// </summary>
    [DataContract(Name = "MediaFile")]
    public class MediaFileDTO
    {
        [DataMember(Name = "name", EmitDefaultValue = true)]
        public string Name { get; set; }

        [DataMember(Name = "extension", EmitDefaultValue = true)]
        public string Extension { get; set; }

        [DataMember(Name = "mediaType", EmitDefaultValue = true)]
        public MediaTypeDTO MediaType { get; set; }

        [DataMember(Name = "width", EmitDefaultValue = false)]
        public int Width { get; set; }

        [DataMember(Name = "height", EmitDefaultValue = false)]
        public int Height { get; set; }

        /// <summary>
        /// A long, so a size above the int limit of 2,147,483,647 bytes still fits; like Width and
        /// Height it is skipped when zero.
        /// </summary>
        [DataMember(Name = "size", EmitDefaultValue = false)]
        public long Size { get; set; }

        [DataMember(Name = "url", EmitDefaultValue = true)]
        public string Url { get; set; }
    }
}
