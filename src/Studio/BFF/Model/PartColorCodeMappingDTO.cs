using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The catalog item and colour a part colour code stands for.
    /// </summary>
    [DataContract(Name = "PartColorCodeMapping")]
    public class PartColorCodeMappingDTO
    {
        [DataMember(Name = "partColorCode", EmitDefaultValue = true)]
        public string PartColorCode { get; set; }

        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        [DataMember(Name = "colorId", EmitDefaultValue = false)]
        public int ColorId { get; set; }
    }
}
