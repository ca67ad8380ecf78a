/*
 * Immutable pairing of an analytics request URI with its WebResponse.
 */
using System.Net;
using System.Net.Http;
using Cysharp.Threading.Tasks;
using WebResponse = Studio.DRAVILIX.Request.WebResponse;

namespace Studio.NorveVik.Models.Analytics
{
    public readonly struct AnalyticsAPICallOperation
    {
        public readonly string RequestUri;
        public readonly WebResponse Response;

        /// <summary>
        /// True only when a URI is set, the status code is nonzero and a response message exists; a
        /// default-constructed value is therefore never complete, because its URI is null.
        /// </summary>
        public bool Completed => !string.IsNullOrEmpty(RequestUri) && Response.StatusCode != 0 && Response.ResponseMessage != null;

        public AnalyticsAPICallOperation(string requestUri = null, WebResponse response = default(WebResponse))
        {
            RequestUri = requestUri;
            Response = response;
        }
    }
}
