using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Meta info of a batch of items.
    /// </summary>
    [DataContract(Name = "MetaInfoBatchResponse")]
    public class MetaInfoBatchResponseDTO
    {
        [DataMember(Name = "items", EmitDefaultValue = true)]
        public List<ItemMetaInfoDTO> Items { get; set; }
    }
}
