using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Studio.BFF.Model {
    /// <summary>
    /// All is 0, so a default status filter includes both private and published models.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MyGalleryModelPublishStatusDTO {
        [EnumMember(Value = "All")] All = 0,
        [EnumMember(Value = "Private")] Private = 1,
        [EnumMember(Value = "Published")] Published = 2,
        /// <summary>
        /// Names the mappers of 010/018 use; each goes on the wire as its own name.
        /// </summary>
        [EnumMember(Value = "NotPublished")] NotPublished = 3,
        [EnumMember(Value = "Unknown")] Unknown = 4
    }

}
