/*
 * Carries the result of a login or token refresh: the access and refresh token strings, when the
 * token expires, two account flags and the user profile.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Tokens issued at login or refresh, with the user they belong to.
    /// </summary>
    [DataContract(Name = "AuthTokenResponse")]
    public class AuthTokenResponseDTO
    {
        [DataMember(Name = "token", EmitDefaultValue = true)]
        public string Token { get; set; }

        [DataMember(Name = "refreshToken", EmitDefaultValue = true)]
        public string RefreshToken { get; set; }

        /// <summary>
        /// A non-nullable DateTime skipped at its default, so a missing key reads back as
        /// DateTime.MinValue rather than as null.
        /// </summary>
        [DataMember(Name = "expirationTime", EmitDefaultValue = false)]
        public DateTime ExpirationTime { get; set; }

        [DataMember(Name = "isUnderage", EmitDefaultValue = false)]
        public bool IsUnderage { get; set; }

        [DataMember(Name = "hasPriviNexProfile", EmitDefaultValue = false)]
        public bool HasPriviNexProfile { get; set; }

        [DataMember(Name = "user", EmitDefaultValue = true)]
        public PriviNexUserDTO User { get; set; }
    }
}
