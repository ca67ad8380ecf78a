/*
 * Describes one set in a list by number, name and category name, with release year and part and
 * lot counts.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A set as listed.
    /// </summary>
    [DataContract(Name = "LEGOSetInfo")]
    public class LEGOSetInfoDTO
    {
        [DataMember(Name = "setNumber", EmitDefaultValue = true)]
        public string SetNumber { get; set; }

        [DataMember(Name = "setName", EmitDefaultValue = true)]
        public string SetName { get; set; }

        [DataMember(Name = "categoryName", EmitDefaultValue = true)]
        public string CategoryName { get; set; }

        /// <summary>
        /// ReleaseYear, PartCount and LotCount are left out when zero, so a reader gets 0 for each
        /// when the key is missing.
        /// </summary>
        [DataMember(Name = "releaseYear", EmitDefaultValue = false)]
        public int ReleaseYear { get; set; }

        [DataMember(Name = "partCount", EmitDefaultValue = false)]
        public int PartCount { get; set; }

        [DataMember(Name = "lotCount", EmitDefaultValue = false)]
        public int LotCount { get; set; }
    }
}
