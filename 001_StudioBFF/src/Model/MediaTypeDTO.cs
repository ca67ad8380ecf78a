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
        [EnumMember(Value = "Video")] Video = 1
    }

}
