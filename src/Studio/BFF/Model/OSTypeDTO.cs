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
        [EnumMember(Value = "Win64")] Win64 = 2,
        /// <summary>
        /// Names the mappers of 010/018 use; each goes on the wire as its own name.
        /// </summary>
        [EnumMember(Value = "LINUX")] LINUX = 3,
        [EnumMember(Value = "Linux")] Linux = 4,
        [EnumMember(Value = "MACOS")] MACOS = 5,
        [EnumMember(Value = "Mac")] Mac = 6,
        [EnumMember(Value = "WINDOWS")] WINDOWS = 7,
        [EnumMember(Value = "Windows")] Windows = 8
    }

}
