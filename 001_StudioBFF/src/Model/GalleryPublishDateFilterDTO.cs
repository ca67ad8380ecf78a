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
        [EnumMember(Value = "PastMonth")] PastMonth = 3
    }

}
