using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Status of the back end: active, deprecated (with the date it stops) or sunset.
    /// </summary>
    [DataContract(Name = "APIStatusResponse")]
    public class APIStatusResponseDTO
    {
        [DataMember(Name = "status", EmitDefaultValue = true)]
        public APIStatusTypeDTO Status { get; set; }

        [DataMember(Name = "sunsetDate", EmitDefaultValue = true)]
        public DateTime? SunsetDate { get; set; }
    }
}
