using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The full category names of the sets.
    /// </summary>
    [DataContract(Name = "LEGOSetCategoryListResponse")]
    public class LEGOSetCategoryListResponseDTO
    {
        [DataMember(Name = "categories", EmitDefaultValue = true)]
        public List<string> Categories { get; set; }
    }
}
