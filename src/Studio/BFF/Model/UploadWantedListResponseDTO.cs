using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Where the user completes the wanted list upload.
    /// </summary>
    [DataContract(Name = "UploadWantedListResponse")]
    public class UploadWantedListResponseDTO
    {
        [DataMember(Name = "completeUploadUrl", EmitDefaultValue = true)]
        public string CompleteUploadUrl { get; set; }
    }
}
