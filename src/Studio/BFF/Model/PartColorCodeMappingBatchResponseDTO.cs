using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The mappings of the requested part colour codes.
    /// </summary>
    [DataContract(Name = "PartColorCodeMappingBatchResponse")]
    public class PartColorCodeMappingBatchResponseDTO
    {
        [DataMember(Name = "items", EmitDefaultValue = true)]
        public List<PartColorCodeMappingDTO> Items { get; set; }
    }
}
