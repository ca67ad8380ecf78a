using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Named external links (text is the key, href the URL).
    /// </summary>
    [DataContract(Name = "ExternalLinksResponse")]
    public class ExternalLinksResponseDTO
    {
        [DataMember(Name = "links", EmitDefaultValue = true)]
        public List<LinkDTO> Links { get; set; }
    }
}
