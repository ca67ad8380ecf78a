using System.Net;
using Newtonsoft.Json;

namespace Studio.NorveVik.Json
{
    /// <summary>
    /// Code may disagree with the HTTP status, so callers should check both.
    /// </summary>
    public struct JsonResponseMeta
    {
        /// <summary>
        /// The application level status code of the response regardless
        /// of the status code sent from the web server.
        /// </summary>
        [JsonProperty("code")]
        public HttpStatusCode Code { get; set; }
    }
}
