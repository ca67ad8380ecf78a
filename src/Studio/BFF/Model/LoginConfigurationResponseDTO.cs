/*
 * Lists the page the login flow redirects to for each outcome, namely success, failure, underage,
 * cancel and an unlinked account, and the local ports a redirect may use.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Redirect pages of the login flow and the local ports the redirect may use.
    /// </summary>
    [DataContract(Name = "LoginConfigurationResponse")]
    public class LoginConfigurationResponseDTO
    {
        [DataMember(Name = "loginSuccessRedirect", EmitDefaultValue = true)]
        public string LoginSuccessRedirect { get; set; }

        [DataMember(Name = "loginFailureRedirect", EmitDefaultValue = true)]
        public string LoginFailureRedirect { get; set; }

        [DataMember(Name = "loginUnderageRedirect", EmitDefaultValue = true)]
        public string LoginUnderageRedirect { get; set; }

        [DataMember(Name = "loginCancelRedirect", EmitDefaultValue = true)]
        public string LoginCancelRedirect { get; set; }

        [DataMember(Name = "loginAccountNotLinkedRedirect", EmitDefaultValue = true)]
        public string LoginAccountNotLinkedRedirect { get; set; }

        /// <summary>
        /// SupportedRedirectPorts may be null when the key is missing, so callers must allow for
        /// both null and an empty list before picking a port.
        /// </summary>
        [DataMember(Name = "supportedRedirectPorts", EmitDefaultValue = true)]
        public List<int> SupportedRedirectPorts { get; set; }
    }
}
