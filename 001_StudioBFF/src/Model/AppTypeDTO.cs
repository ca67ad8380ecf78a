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
        Production = 1
    }

}
