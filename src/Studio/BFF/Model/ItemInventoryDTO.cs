/*
 * Describes one item of an inventory result: its number, name, optional type and the list of
 * entries it contains.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// An item of an inventory answer, with its entries (sub items).
    /// </summary>
    [DataContract(Name = "ItemInventory")]
    public class ItemInventoryDTO
    {
        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        [DataMember(Name = "name", EmitDefaultValue = true)]
        public string Name { get; set; }

        /// <summary>
        /// Nullable here, unlike in ItemIDDTO, so an absent type reads as null rather than as the
        /// enum's zero value.
        /// </summary>
        [DataMember(Name = "itemType", EmitDefaultValue = true)]
        public ItemTypeDTO? ItemType { get; set; }

        [DataMember(Name = "entries", EmitDefaultValue = true)]
        public List<ItemInventoryEntryDTO> Entries { get; set; }
    }
}
