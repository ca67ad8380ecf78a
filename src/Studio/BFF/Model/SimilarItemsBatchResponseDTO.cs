using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Similar items of a batch of items.
    /// </summary>
    [DataContract(Name = "SimilarItemsBatchResponse")]
    public class SimilarItemsBatchResponseDTO
    {
        [DataMember(Name = "items", EmitDefaultValue = true)]
        public List<SimilarItemsDTO> Items { get; set; }
    }
}
