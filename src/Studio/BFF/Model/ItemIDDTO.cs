/*
 * Pairs an item type enum with an item number string to name one catalog item.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Identifies a catalog item by type and number.
    /// </summary>
    [DataContract(Name = "ItemID")]
    public class ItemIDDTO
    {
        /// <summary>
        /// The parameterless constructor lets the object be built empty and filled through the
        /// setters.
        /// </summary>
        public ItemIDDTO()
        {
        }

        public ItemIDDTO(ItemTypeDTO itemType, string itemNumber)
        {
            ItemType = itemType;
            ItemNumber = itemNumber;
        }

        [DataMember(Name = "itemType", EmitDefaultValue = true)]
        public ItemTypeDTO ItemType { get; set; }

        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }
    }
}
