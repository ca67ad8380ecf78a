using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;


namespace Studio.BFF.Model {
    
    /// <summary>
    /// App Data Featured Item Display Mode Types
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FeaturedItemDisplayModeDTO
    {
        /// <summary>
        /// Enum Default for value: Default
        /// </summary>
        [EnumMember(Value = "Default")]
        Default = 0,
        
        /// <summary>
        /// Enum Once for value: Once
        /// </summary>
        [EnumMember(Value = "Once")]
        Once = 1,
        
        /// <summary>
        /// Enum NPS for value: NPS
        /// </summary>
        [EnumMember(Value = "NPS")]
        NPS = 2,
        /// <summary>
        /// Names the mappers of 010/018 use; each goes on the wire as its own name.
        /// </summary>
        [EnumMember(Value = "DESKTOP_AND_MOBILE")] DESKTOP_AND_MOBILE = 3,
        [EnumMember(Value = "DESKTOP_ONLY")] DESKTOP_ONLY = 4,
        [EnumMember(Value = "MOBILE_ONLY")] MOBILE_ONLY = 5
    }

}
