using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Studio.BFF.Model {
    /// <summary>
    /// SetName is 0, so a default request sorts alphabetically by set name.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LEGOSetSortTypeDTO {
        [EnumMember(Value = "SetName")] SetName = 0,
        [EnumMember(Value = "ReleaseYear")] ReleaseYear = 1,
        [EnumMember(Value = "PartCount")] PartCount = 2
    }

}
