using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A gallery activity (event) with its own model list.
    /// </summary>
    [DataContract(Name = "GalleryActivity")]
    public class GalleryActivityDTO
    {
        [DataMember(Name = "eventId", EmitDefaultValue = false)]
        public int EventId { get; set; }

        [DataMember(Name = "name", EmitDefaultValue = true)]
        public string Name { get; set; }
    }
}
