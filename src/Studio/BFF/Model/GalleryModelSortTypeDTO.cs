/*
 * Gives gallery model sort keys as JSON strings. StringEnumConverter writes each member as its
 * EnumMember value, which is the member name, and reads it back the same way.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Studio.BFF.Model {
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GalleryModelSortTypeDTO {
        [EnumMember(Value = "Likes")] Likes = 0,
        [EnumMember(Value = "Views")] Views = 1,
        [EnumMember(Value = "Downloads")] Downloads = 2,
        [EnumMember(Value = "RecentlyLiked")] RecentlyLiked = 3,
        [EnumMember(Value = "PublishDate")] PublishDate = 4,
        /// <summary>
        /// Names the mappers of 010/018 use; each goes on the wire as its own name.
        /// </summary>
        [EnumMember(Value = "Builders")] Builders = 5,
        [EnumMember(Value = "Name")] Name = 6,
        [EnumMember(Value = "Pieces")] Pieces = 7,
        [EnumMember(Value = "PublishedDate")] PublishedDate = 8,
        /// <summary>
        /// Unknown sits last at 9 rather than at 0, so an unset field of this type defaults to
        /// Likes.
        /// </summary>
        [EnumMember(Value = "Unknown")] Unknown = 9
    }

}
