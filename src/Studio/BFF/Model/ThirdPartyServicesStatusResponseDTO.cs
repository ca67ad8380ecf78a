using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Whether the third-party services are online.
    /// </summary>
    [DataContract(Name = "ThirdPartyServicesStatusResponse")]
    public class ThirdPartyServicesStatusResponseDTO
    {
        [DataMember(Name = "isPriviNexOnline", EmitDefaultValue = false)]
        public bool IsPriviNexOnline { get; set; }
    }
}
