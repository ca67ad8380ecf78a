using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Studio.BFF.Model {
    /// <summary>
    /// Ascending is 0, so an unset direction sorts ascending.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SortOrderDTO {
        [EnumMember(Value = "Ascending")] Ascending = 0,
        [EnumMember(Value = "Descending")] Descending = 1,
        /// <summary>
        /// Names the mappers of 010/018 use; each goes on the wire as its own name.
        /// </summary>
        [EnumMember(Value = "Asc")] Asc = 2,
        [EnumMember(Value = "Desc")] Desc = 3
    }

}
