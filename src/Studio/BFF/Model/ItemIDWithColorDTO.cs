/*
 * Names one catalog item in one colour by type, number and numeric colour id.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Identifies a catalog item in one colour.
    /// </summary>
    [DataContract(Name = "ItemIDWithColor")]
    public class ItemIDWithColorDTO
    {
        public ItemIDWithColorDTO()
        {
        }

        /// <summary>
        /// Sets all three members at once; the parameterless constructor leaves ItemNumber null and
        /// ItemType and ColorId at zero.
        /// </summary>
        public ItemIDWithColorDTO(ItemTypeDTO itemType, string itemNumber, int colorId)
        {
            ItemType = itemType;
            ItemNumber = itemNumber;
            ColorId = colorId;
        }

        [DataMember(Name = "itemType", EmitDefaultValue = true)]
        public ItemTypeDTO ItemType { get; set; }

        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        /// <summary>
        /// A ColorId of 0 is not written, being the int default.
        /// </summary>
        [DataMember(Name = "colorId", EmitDefaultValue = false)]
        public int ColorId { get; set; }
    }
}
