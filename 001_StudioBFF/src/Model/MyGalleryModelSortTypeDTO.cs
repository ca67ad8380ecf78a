using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Studio.BFF.Model {
    /// <summary>
    /// CreationDate is 0 and becomes the default sort when none is chosen.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MyGalleryModelSortTypeDTO {
        [EnumMember(Value = "CreationDate")] CreationDate = 0,
        [EnumMember(Value = "ModelName")] ModelName = 1,
        [EnumMember(Value = "ModifiedDate")] ModifiedDate = 2
    }

}
