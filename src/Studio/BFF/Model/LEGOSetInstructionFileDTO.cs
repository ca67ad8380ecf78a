using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A building instruction file of a set and its cover.
    /// </summary>
    [DataContract(Name = "LEGOSetInstructionFile")]
    public class LEGOSetInstructionFileDTO
    {
        [DataMember(Name = "fileUrl", EmitDefaultValue = true)]
        public string FileUrl { get; set; }

        [DataMember(Name = "coverUrl", EmitDefaultValue = true)]
        public string CoverUrl { get; set; }
    }
}
