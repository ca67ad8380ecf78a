using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Price guides of a batch of items.
    /// </summary>
    [DataContract(Name = "PriceGuideBatchResponse")]
    public class PriceGuideBatchResponseDTO
    {
        [DataMember(Name = "items", EmitDefaultValue = true)]
        public List<PriceGuideItemDTO> Items { get; set; }
    }
}
