using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The requested inventory and the inventories of the items it references.
    /// </summary>
    [DataContract(Name = "InventoriesResponse")]
    public class InventoriesResponseDTO
    {
        [DataMember(Name = "items", EmitDefaultValue = true)]
        public List<ItemInventoryDTO> Items { get; set; }
    }
}
