using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The URI the browser opens to log in.
    /// </summary>
    [DataContract(Name = "AuthorizationUriResponse")]
    public class AuthorizationUriResponseDTO
    {
        [DataMember(Name = "authorizationUri", EmitDefaultValue = true)]
        public string AuthorizationUri { get; set; }
    }
}
