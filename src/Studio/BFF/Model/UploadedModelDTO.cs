using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A model registered after upload, and where to edit it.
    /// </summary>
    [DataContract(Name = "UploadedModel")]
    public class UploadedModelDTO
    {
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public int Id { get; set; }

        [DataMember(Name = "editModelUrl", EmitDefaultValue = true)]
        public string EditModelUrl { get; set; }
    }
}
