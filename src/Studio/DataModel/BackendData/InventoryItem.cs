using System.Collections.Generic;
using ItemType = Script.DataModels.ItemType;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A catalog item and, for a set, the entries of its inventory.
    /// </summary>
    public class InventoryItem
    {
        public string ItemNumber { get; set; }
        public string ItemName { get; set; }
        public ItemType ItemType { get; set; }
        public List<InventoryEntry> SubItems { get; set; }
    }
}
