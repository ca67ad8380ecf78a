/*
 * Returns one page of sets with its page number and a total count; the constructor takes them in
 * the order page, total, list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// One page of sets.
    /// </summary>
    [DataContract(Name = "LEGOSetListResponse")]
    public class LEGOSetListResponseDTO
    {
        public LEGOSetListResponseDTO()
        {
        }

        /// <summary>
        /// Stores the list reference as given, so a null argument leaves Sets null and later
        /// changes to the list show in Sets.
        /// </summary>
        public LEGOSetListResponseDTO(int pageNumber, int totalCount, List<LEGOSetInfoDTO> sets)
        {
            PageNumber = pageNumber;
            TotalCount = totalCount;
            Sets = sets;
        }

        /// <summary>
        /// PageNumber and TotalCount are skipped when zero.
        /// </summary>
        [DataMember(Name = "pageNumber", EmitDefaultValue = false)]
        public int PageNumber { get; set; }

        [DataMember(Name = "totalCount", EmitDefaultValue = false)]
        public int TotalCount { get; set; }

        [DataMember(Name = "sets", EmitDefaultValue = true)]
        public List<LEGOSetInfoDTO> Sets { get; set; }
    }
}
