using ItemType = Script.DataModels.ItemType;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// One line of a wanted list.
    /// </summary>
    public class WantedItem
    {
        public string ItemNumber { get; set; }
        public ItemType ItemType { get; set; }
        public int ColorId { get; set; }
        public int Quantity { get; set; }
    }
}
