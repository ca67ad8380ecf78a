using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// An item similar to a requested one.
    /// </summary>
    [DataContract(Name = "SimilarItemEntry")]
    public class SimilarItemEntryDTO
    {
        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        [DataMember(Name = "name", EmitDefaultValue = true)]
        public string Name { get; set; }
    }
}
