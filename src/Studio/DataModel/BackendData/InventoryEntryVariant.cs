namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// An item in a color with its count in the inventory (extra pieces counted apart).
    /// </summary>
    public class InventoryEntryVariant
    {
        public InventoryItem Item { get; set; }
        public int ColorId { get; set; }
        public int Quantity { get; set; }
        public int ExtraQuantity { get; set; }
    }
}
