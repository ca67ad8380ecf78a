using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;


namespace Studio.BFF.Model {
    
    /// <summary>
    /// App Data Advanced Access Types
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AppTypeDTO
    {
        /// <summary>
        /// Enum EarlyAccess for value: EarlyAccess
        /// </summary>
        [EnumMember(Value = "EarlyAccess")]
        EarlyAccess = 0,
        
        /// <summary>
        /// Enum Production for value: Production
        /// </summary>
        [EnumMember(Value = "Production")]
        Production = 1,
        /// <summary>
        /// Names the mappers of 010/018 use; each goes on the wire as its own name.
        /// </summary>
        [EnumMember(Value = "General")] General = 2,
        [EnumMember(Value = "STUDIO")] STUDIO = 3,
        [EnumMember(Value = "STUDIOEA")] STUDIOEA = 4,
        [EnumMember(Value = "Stable")] Stable = 5
    }

}
