using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Studio.BFF.Model {
    /// <summary>
    /// AllDesigns is 0, so an unset filter shows every design.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GalleryVisibilityFilterDTO {
        [EnumMember(Value = "AllDesigns")] AllDesigns = 0,
        [EnumMember(Value = "ForDisplayOnly")] ForDisplayOnly = 1,
        [EnumMember(Value = "Downloadable")] Downloadable = 2,
        /// <summary>
        /// Names the mappers of 010/018 use; each goes on the wire as its own name.
        /// </summary>
        [EnumMember(Value = "All")] All = 3,
        [EnumMember(Value = "Private")] Private = 4,
        [EnumMember(Value = "Public")] Public = 5
    }

}
