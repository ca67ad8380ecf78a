using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Studio.BFF.Model {
    /// <summary>
    /// Media kinds beyond Image and Video cannot be read into this type.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MediaTypeDTO {
        [EnumMember(Value = "Image")] Image = 0,
        [EnumMember(Value = "Video")] Video = 1,
        /// <summary>
        /// Names the mappers of 010/018 use; each goes on the wire as its own name.
        /// </summary>
        [EnumMember(Value = "GIF")] GIF = 2,
        [EnumMember(Value = "IMAGE")] IMAGE = 3
    }

}
