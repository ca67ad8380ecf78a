using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A colour an item is known in.
    /// </summary>
    [DataContract(Name = "ItemColor")]
    public class ItemColorDTO
    {
        [DataMember(Name = "colorId", EmitDefaultValue = false)]
        public int ColorId { get; set; }
    }
}
