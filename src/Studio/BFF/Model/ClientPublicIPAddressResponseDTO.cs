using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The public IP address the server sees for this client.
    /// </summary>
    [DataContract(Name = "ClientPublicIPAddressResponse")]
    public class ClientPublicIPAddressResponseDTO
    {
        [DataMember(Name = "clientIpAddress", EmitDefaultValue = true)]
        public string ClientIpAddress { get; set; }
    }
}
