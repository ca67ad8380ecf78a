using System.Net.Http.Headers;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Studio.DRAVILIX.Request;
using Studio.NorveVik.Json;

namespace Studio.NorveVik.Request
{
    /// <summary>
    /// Sends a REST call of the back end: the data as JSON body of a POST, authorized with the
    /// app token, the JSON answer of a success status parsed into T with the NorveVik JSON
    /// settings.
    /// </summary>
    public static class PriviNexRequestUtility
    {
        public static async UniTask<RESTAPIResponse<T>> SendRESTAPIRequestAsync<T>(string url, object data, string appToken)
        {
            PriviNexRequestDefaults.SetupDefaults();

            using (var request = WebRequest.PostRequest(url))
            {
                request.SetContentFromObjectAsJson(data);
                if (!string.IsNullOrEmpty(appToken))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", appToken);
                }

                var response = await request.SendRequestForStringAsync();
                var result = default(T);
                if (response.HadSuccessCode && !string.IsNullOrEmpty(response.Data))
                {
                    try
                    {
                        result = JsonHelper.Deserialize<T>(response.Data);
                    }
                    catch (JsonException)
                    {
                        return new RESTAPIResponse<T>(default, false, (int)WebResponseCode.FailureToParse, "Failed to parse json.");
                    }
                }

                return new RESTAPIResponse<T>(result, response.HadSuccessCode, response.StatusCode, response.ResponseMessage);
            }
        }

        /// <summary>
        /// The parsed answer (default when the call failed or the body was not JSON), with the status.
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
