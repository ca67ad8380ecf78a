using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;


namespace Studio.BFF.Model {
    
    /// <summary>
    /// Defines APIStatusTypeDTO
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum APIStatusTypeDTO
    {
        /// <summary>
        /// Enum Active for value: Active
        /// </summary>
        [EnumMember(Value = "Active")]
        Active = 0,
        
        /// <summary>
        /// Enum Deprecated for value: Deprecated
        /// </summary>
        [EnumMember(Value = "Deprecated")]
        Deprecated = 1,
        
        /// <summary>
        /// Enum Sunset for value: Sunset
        /// </summary>
        [EnumMember(Value = "Sunset")]
        Sunset = 2,
        
        /// <summary>
        /// Enum Unknown for value: Unknown
        /// </summary>
        [EnumMember(Value = "Unknown")]
        Unknown = 3
    }

}
