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
        [EnumMember(Value = "ModifiedDate")] ModifiedDate = 2,
        /// <summary>
        /// Names the mappers of 010/018 use; each goes on the wire as its own name.
        /// </summary>
        [EnumMember(Value = "DateCreated")] DateCreated = 3,
        [EnumMember(Value = "LatestModified")] LatestModified = 4,
        [EnumMember(Value = "Name")] Name = 5
    }

}
