/*
 * Groups items similar to one item number and type into four lists: parts with similar molds,
 * parts with different molds, assemblies in other colours and the same items with similar
 * patterns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Items similar to one requested item, by kind of similarity.
    /// </summary>
    [DataContract(Name = "SimilarItems")]
    public class SimilarItemsDTO
    {
        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        [DataMember(Name = "itemType", EmitDefaultValue = true)]
        public ItemTypeDTO ItemType { get; set; }

        /// <summary>
        /// Each of the four lists may be null when its key is absent, so a reader should treat null
        /// as no matches of that kind.
        /// </summary>
        [DataMember(Name = "similarPartsWithSimilarMolds", EmitDefaultValue = true)]
        public List<SimilarItemEntryDTO> SimilarPartsWithSimilarMolds { get; set; }

        [DataMember(Name = "similarPartsWithDifferentMolds", EmitDefaultValue = true)]
        public List<SimilarItemEntryDTO> SimilarPartsWithDifferentMolds { get; set; }

        [DataMember(Name = "similarAssembliesWithDifferentColors", EmitDefaultValue = true)]
        public List<SimilarItemEntryDTO> SimilarAssembliesWithDifferentColors { get; set; }

        [DataMember(Name = "sameItemsWithSimilarPatterns", EmitDefaultValue = true)]
        public List<SimilarItemEntryDTO> SameItemsWithSimilarPatterns { get; set; }
    }
}
