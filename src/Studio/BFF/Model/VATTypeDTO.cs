using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Studio.BFF.Model {
    /// <summary>
    /// Default is 0, so an unset region is sent as "Default" rather than any named tax region.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum VATTypeDTO {
        [EnumMember(Value = "Default")] Default = 0,
        [EnumMember(Value = "EU")] EU = 1,
        [EnumMember(Value = "Norway")] Norway = 2,
        [EnumMember(Value = "UK")] UK = 3,
        /// <summary>
        /// Names the mappers of 010/018 use; each goes on the wire as its own name.
        /// </summary>
        [EnumMember(Value = "GB")] GB = 4,
        [EnumMember(Value = "NO")] NO = 5,
        [EnumMember(Value = "None")] None = 6
    }

}
