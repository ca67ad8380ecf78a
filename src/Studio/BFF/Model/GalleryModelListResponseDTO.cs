/*
 * Returns one page of gallery models with its page number and a total count.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// One page of gallery models.
    /// </summary>
    [DataContract(Name = "GalleryModelListResponse")]
    public class GalleryModelListResponseDTO
    {
        [DataMember(Name = "models", EmitDefaultValue = true)]
        public List<GalleryModelDTO> Models { get; set; }

        /// <summary>
        /// PageNumber and TotalCount are skipped when zero, so an empty result may arrive with
        /// neither key.
        /// </summary>
        [DataMember(Name = "pageNumber", EmitDefaultValue = false)]
        public int PageNumber { get; set; }

        [DataMember(Name = "totalCount", EmitDefaultValue = false)]
        public int TotalCount { get; set; }
    }
}
