/*
 * Describes physical data for one item number: its weight, the three box dimensions as doubles and
 * the list of colours it comes in.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Weight, box size and known colours of an item.
    /// </summary>
    [DataContract(Name = "ItemMetaInfo")]
    public class ItemMetaInfoDTO
    {
        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        /// <summary>
        /// Each double is skipped at 0.0, so a reader cannot tell a missing measurement from a true
        /// zero.
        /// </summary>
        [DataMember(Name = "weight", EmitDefaultValue = false)]
        public double Weight { get; set; }

        [DataMember(Name = "boxWidth", EmitDefaultValue = false)]
        public double BoxWidth { get; set; }

        [DataMember(Name = "boxHeight", EmitDefaultValue = false)]
        public double BoxHeight { get; set; }

        [DataMember(Name = "boxLength", EmitDefaultValue = false)]
        public double BoxLength { get; set; }

        [DataMember(Name = "colors", EmitDefaultValue = true)]
        public List<ItemColorDTO> Colors { get; set; }
    }
}
