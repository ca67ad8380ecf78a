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
        NPS = 2
    }

}
