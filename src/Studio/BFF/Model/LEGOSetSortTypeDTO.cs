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
        [EnumMember(Value = "PartCount")] PartCount = 2,
        /// <summary>
        /// Names the mappers of 010/018 use; each goes on the wire as its own name.
        /// </summary>
        [EnumMember(Value = "Date")] Date = 3,
        [EnumMember(Value = "Name")] Name = 4,
        [EnumMember(Value = "Pieces")] Pieces = 5
    }

}
