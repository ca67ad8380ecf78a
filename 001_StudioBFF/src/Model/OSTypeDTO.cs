using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Studio.BFF.Model {
    /// <summary>
    /// Only these three platform names are accepted on the wire.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum OSTypeDTO {
        [EnumMember(Value = "MacOS")] MacOS = 0,
        [EnumMember(Value = "Win32")] Win32 = 1,
        [EnumMember(Value = "Win64")] Win64 = 2
    }

}
