using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Where to check whether tracking is allowed, and the client IP address.
    /// </summary>
    [DataContract(Name = "LEGOCompliantTrackingConfiguration")]
    public class LEGOCompliantTrackingConfigurationDTO
    {
        [DataMember(Name = "allowedCountriesEndpoint", EmitDefaultValue = true)]
        public string AllowedCountriesEndpoint { get; set; }

        [DataMember(Name = "clientIpAddress", EmitDefaultValue = true)]
        public string ClientIpAddress { get; set; }
    }
}
