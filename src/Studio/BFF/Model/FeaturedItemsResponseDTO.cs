using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The featured items for this app, version and OS.
    /// </summary>
    [DataContract(Name = "FeaturedItemsResponse")]
    public class FeaturedItemsResponseDTO
    {
        [DataMember(Name = "featuredItems", EmitDefaultValue = true)]
        public List<FeaturedItemDTO> FeaturedItems { get; set; }
    }
}
