using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Whether the user likes each of the requested models.
    /// </summary>
    [DataContract(Name = "ModelsLikedResponse")]
    public class ModelsLikedResponseDTO
    {
        [DataMember(Name = "modelsLiked", EmitDefaultValue = true)]
        public List<ModelLikedResponseDTO> ModelsLiked { get; set; }
    }
}
