/*
 * Keys for static app data, serialized as strings through StringEnumConverter from each EnumMember
 * value, which equals the member name. An unset key defaults to ElementIdMapping, value 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Studio.BFF.Model {
    [JsonConverter(typeof(StringEnumConverter))]
    public enum StaticAppDataKeyDTO {
        [EnumMember(Value = "ElementIdMapping")] ElementIdMapping = 0,
        [EnumMember(Value = "AlternateBLItemNoMapping")] AlternateBLItemNoMapping = 1,
        [EnumMember(Value = "LDrawLxfmlPartMapping")] LDrawLxfmlPartMapping = 2,
        [EnumMember(Value = "LDrawLxfmlPartMappingLegacy")] LDrawLxfmlPartMappingLegacy = 3,
        [EnumMember(Value = "LDrawLxfmlPartMappingLegacyV56")] LDrawLxfmlPartMappingLegacyV56 = 4
    }

}
