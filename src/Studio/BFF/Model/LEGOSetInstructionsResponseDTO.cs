using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The building instruction files of a set.
    /// </summary>
    [DataContract(Name = "LEGOSetInstructionsResponse")]
    public class LEGOSetInstructionsResponseDTO
    {
        [DataMember(Name = "files", EmitDefaultValue = true)]
        public List<LEGOSetInstructionFileDTO> Files { get; set; }
    }
}
