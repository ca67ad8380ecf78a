/*
 * Login reply read from camel-case JSON keys; it does not extend AccountResponse, so its return
 * code and user are kept in properties the serializer skips.
 */
using Newtonsoft.Json;

namespace Studio.NorveVik.Models.Account
{
    public class LoginResponse
    {
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }
        [JsonProperty("hasProfile")]
        public bool HasProfile { get; set; }
        [JsonProperty("newTermsOfServiceRequired")]
        public bool NewTermsOfServiceRequired { get; set; }
        [JsonProperty("newPrivacyPolicyRequired")]
        public bool NewPrivacyPolicyRequired { get; set; }
        [JsonProperty("userNumber")]
        public int UserNumber { get; set; }

        [JsonIgnore]
        public UserAccount User { get; set; }
        /// <summary>
        /// The JSON serializer ignores this, so it stays 0 unless assigned.
        /// </summary>
        [JsonIgnore]
        public int ReturnCode { get; set; }
    }
}
