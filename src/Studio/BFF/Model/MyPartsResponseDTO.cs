using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The parts of the user's inventory.
    /// </summary>
    [DataContract(Name = "MyPartsResponse")]
    public class MyPartsResponseDTO
    {
        [DataMember(Name = "items", EmitDefaultValue = true)]
        public List<MyPartsItemDTO> Items { get; set; }
    }
}
