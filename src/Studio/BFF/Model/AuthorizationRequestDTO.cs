using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The authorization code and state returned to the login redirect.
    /// </summary>
    [DataContract(Name = "AuthorizationRequest")]
    public class AuthorizationRequestDTO
    {
        [DataMember(Name = "code", EmitDefaultValue = true)]
        public string Code { get; set; }

        [DataMember(Name = "state", EmitDefaultValue = true)]
        public string State { get; set; }
    }
}
