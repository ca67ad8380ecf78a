using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The refresh token to exchange for a new access token.
    /// </summary>
    [DataContract(Name = "RefreshTokenRequest")]
    public class RefreshTokenRequestDTO
    {
        [DataMember(Name = "token", EmitDefaultValue = true)]
        public string Token { get; set; }
    }
}
