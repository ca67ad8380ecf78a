/*
 * Describes one variant within an inventory entry: item type, number and name, with a quantity, an
 * extra quantity and a colour id.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// An item of an inventory entry in one colour and quantity.
    /// </summary>
    [DataContract(Name = "ItemInventoryEntryVariant")]
    public class ItemInventoryEntryVariantDTO
    {
        [DataMember(Name = "itemType", EmitDefaultValue = true)]
        public ItemTypeDTO? ItemType { get; set; }

        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        [DataMember(Name = "name", EmitDefaultValue = true)]
        public string Name { get; set; }

        /// <summary>
        /// Quantity, ExtraQuantity and ColorId are skipped when zero, so a missing key means zero,
        /// while the nullable ItemType reads as null when missing.
        /// </summary>
        [DataMember(Name = "quantity", EmitDefaultValue = false)]
        public int Quantity { get; set; }

        [DataMember(Name = "extraQuantity", EmitDefaultValue = false)]
        public int ExtraQuantity { get; set; }

        [DataMember(Name = "colorId", EmitDefaultValue = false)]
        public int ColorId { get; set; }
    }
}
