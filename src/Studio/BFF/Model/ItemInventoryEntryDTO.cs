using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// One entry of an inventory: the item and its sticker variants.
    /// </summary>
    [DataContract(Name = "ItemInventoryEntry")]
    public class ItemInventoryEntryDTO
    {
        [DataMember(Name = "item", EmitDefaultValue = true)]
        public ItemInventoryEntryVariantDTO Item { get; set; }

        [DataMember(Name = "stickerVariants", EmitDefaultValue = true)]
        public List<ItemInventoryEntryVariantDTO> StickerVariants { get; set; }
    }
}
