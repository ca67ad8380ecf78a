/*
 * Reports for one model id whether it is liked; both members are skipped at their defaults, so a
 * false IsLiked is not written.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Whether the user likes a model.
    /// </summary>
    [DataContract(Name = "ModelLikedResponse")]
    public class ModelLikedResponseDTO
    {
        [DataMember(Name = "modelId", EmitDefaultValue = false)]
        public int ModelId { get; set; }

        [DataMember(Name = "isLiked", EmitDefaultValue = false)]
        public bool IsLiked { get; set; }
    }
}
