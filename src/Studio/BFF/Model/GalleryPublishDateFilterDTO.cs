using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Studio.BFF.Model {
    /// <summary>
    /// AnyTime is 0, so a default filter applies no date limit.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GalleryPublishDateFilterDTO {
        [EnumMember(Value = "AnyTime")] AnyTime = 0,
        [EnumMember(Value = "Past24Hours")] Past24Hours = 1,
        [EnumMember(Value = "PastWeek")] PastWeek = 2,
        [EnumMember(Value = "PastMonth")] PastMonth = 3,
        /// <summary>
        /// Names the mappers of 010/018 use; each goes on the wire as its own name.
        /// </summary>
        [EnumMember(Value = "Any")] Any = 4,
        [EnumMember(Value = "Last24Hours")] Last24Hours = 5,
        [EnumMember(Value = "LastMonth")] LastMonth = 6,
        [EnumMember(Value = "LastWeek")] LastWeek = 7
    }

}
