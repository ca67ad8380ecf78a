/*
 * Names one wanted item by number, type and colour id, with the quantity wanted.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// An item of a wanted list.
    /// </summary>
    [DataContract(Name = "WantedItem")]
    public class WantedItemDTO
    {
        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        [DataMember(Name = "itemType", EmitDefaultValue = true)]
        public ItemTypeDTO ItemType { get; set; }

        /// <summary>
        /// ColorId and Quantity are left out when zero, so a reader gets 0 for a missing key.
        /// </summary>
        [DataMember(Name = "colorId", EmitDefaultValue = false)]
        public int ColorId { get; set; }

        [DataMember(Name = "quantity", EmitDefaultValue = false)]
        public int Quantity { get; set; }
    }
}
