using Studio.BFF.Model;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A catalog item id as the back end takes it.
    /// </summary>
    public class ItemIDDTO
    {
        public ItemTypeDTO ItemType { get; }
        public string ItemNumber { get; }

        public ItemIDDTO(ItemTypeDTO itemType, string itemNumber)
        {
            ItemType = itemType;
            ItemNumber = itemNumber;
        }
    }
}
