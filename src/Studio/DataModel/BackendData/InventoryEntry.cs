using System.Collections.Generic;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// One line of an inventory: the item in its color, and the sticker sheets that may stand in for it.
    /// </summary>
    public class InventoryEntry
    {
        public InventoryEntryVariant Item { get; set; }
        public List<InventoryEntryVariant> StickerVariants { get; set; }
    }
}
