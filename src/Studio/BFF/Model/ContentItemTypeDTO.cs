using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;


namespace Studio.BFF.Model {
    
    /// <summary>
    /// Content Item Types
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ContentItemTypeDTO
    {
        /// <summary>
        /// Enum HTMLText for value: HTMLText
        /// </summary>
        [EnumMember(Value = "HTMLText")]
        HTMLText = 0,
        
        /// <summary>
        /// A CDN File (Image/Video)
        /// </summary>
        [EnumMember(Value = "MediaFile")]
        MediaFile = 1,
        
        /// <summary>
        /// Enum ExternalLink for value: ExternalLink
        /// </summary>
        [EnumMember(Value = "ExternalLink")]
        ExternalLink = 2,
        /// <summary>
        /// Names the mappers of 010/018 use; each goes on the wire as its own name.
        /// </summary>
        [EnumMember(Value = "Minifig")] Minifig = 3,
        [EnumMember(Value = "Model")] Model = 4,
        [EnumMember(Value = "Part")] Part = 5
    }

}
