/*
 * Sends a list of part colour code strings in one request.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Part colour codes to map to catalog items.
    /// </summary>
    [DataContract(Name = "PartColorCodeMappingBatchRequest")]
    public class PartColorCodeMappingBatchRequestDTO
    {
        public PartColorCodeMappingBatchRequestDTO()
        {
        }

        /// <summary>
        /// Keeps the given list without copying, so a null argument leaves PartColorCodes null.
        /// </summary>
        public PartColorCodeMappingBatchRequestDTO(List<string> partColorCodes)
        {
            PartColorCodes = partColorCodes;
        }

        [DataMember(Name = "partColorCodes", EmitDefaultValue = true)]
        public List<string> PartColorCodes { get; set; }
    }
}
