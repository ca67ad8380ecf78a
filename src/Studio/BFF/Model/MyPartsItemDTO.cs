using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A part of the user's inventory in one colour.
    /// </summary>
    [DataContract(Name = "MyPartsItem")]
    public class MyPartsItemDTO
    {
        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        [DataMember(Name = "color", EmitDefaultValue = false)]
        public int Color { get; set; }

        [DataMember(Name = "quantity", EmitDefaultValue = false)]
        public int Quantity { get; set; }
    }
}
