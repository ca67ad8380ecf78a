using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Application id and namespace of the event tracker and its collector endpoint.
    /// </summary>
    [DataContract(Name = "SnowplowTrackerConfiguration")]
    public class SnowplowTrackerConfigurationDTO
    {
        [DataMember(Name = "applicationId", EmitDefaultValue = true)]
        public string ApplicationId { get; set; }

        [DataMember(Name = "applicationNamespace", EmitDefaultValue = true)]
        public string ApplicationNamespace { get; set; }

        [DataMember(Name = "unconsentedTrackingCollectorEndpoint", EmitDefaultValue = true)]
        public string UnconsentedTrackingCollectorEndpoint { get; set; }
    }
}
