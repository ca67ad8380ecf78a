using System.Net.Http.Headers;
using Cysharp.Threading.Tasks;
using Studio.DRAVILIX.Request;

namespace Studio.NorveVik.Request
{
    /// <summary>
    /// Sends a REST call of the back end: the data as JSON body of a POST, authorized with the
    /// app token, the JSON answer parsed into T.
    /// </summary>
    public static class PriviNexRequestUtility
    {
        public static async UniTask<RESTAPIResponse<T>> SendRESTAPIRequestAsync<T>(string url, object data, string appToken) where T : class
        {
            PriviNexRequestDefaults.SetupDefaults();

            using (var request = WebRequest.PostRequest(url))
            {
                request.SetContentFromObjectAsJson(data);
                if (!string.IsNullOrEmpty(appToken))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", appToken);
                }

                var response = await request.SendRequestForJsonAsync<T>();
                return new RESTAPIResponse<T>(response.Data, response.HadSuccessCode, response.StatusCode, response.ResponseMessage);
            }
        }

        /// <summary>
        /// The parsed answer (null when the call failed or the body was not JSON), with the status.
        /// </summary>
        public readonly struct RESTAPIResponse<T>
        {
            public T Result { get; }
            public bool HadSuccessCode { get; }
            public int StatusCode { get; }
            public string ResponseMessage { get; }

            public RESTAPIResponse(T result, bool hadSuccessCode, int statusCode, string responseMessage)
            {
                Result = result;
                HadSuccessCode = hadSuccessCode;
                StatusCode = statusCode;
                ResponseMessage = responseMessage;
            }
        }
    }
}
