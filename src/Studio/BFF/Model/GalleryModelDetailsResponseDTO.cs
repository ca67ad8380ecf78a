using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The details of one gallery model.
    /// </summary>
    [DataContract(Name = "GalleryModelDetailsResponse")]
    public class GalleryModelDetailsResponseDTO
    {
        [DataMember(Name = "model", EmitDefaultValue = true)]
        public GalleryModelDetailsDTO Model { get; set; }
    }
}
