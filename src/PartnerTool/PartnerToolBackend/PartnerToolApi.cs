/*
 * Calls the partner backend over HTTP and sends the configured API key in an x-api-key header with
 * each request. Status checks and JSON lookups go through the injected request client, while file
 * downloads use a separate web request that writes to disk with optional progress. Endpoint and
 * key are read from the config on each call, so changes to the config object apply to the next
 * request.
 */
using System;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using System.IO;
using System.Net;
using System.Net.Http;
using PartnerTool.PartnerToolBackend.Models;
using Studio.NorveVik;
using Studio.Common.Client;
using WebRequest = Studio.DRAVILIX.Request.WebRequest;

namespace PartnerTool.PartnerToolBackend
{
    public class PartnerToolApi : IPartnerToolApi
    {
        private readonly IRequestClient _requestClient;
        private readonly IPartnerToolConfig _config;
        private string APIKey => _config.ApiKey;
        private string Endpoint => _config.Endpoint;

        public PartnerToolApi(IRequestClient requestClient, IPartnerToolConfig config)
        {
            _requestClient = requestClient;
            _config = config;
        }

        public async UniTask<HttpStatusCode> CheckApiStatusAsync()
        {
            var address = Path.Combine(Endpoint, $"ServiceStatus");
            var response = await SendRequestWithApiKey(HttpMethod.Get, address);
            // Returns the status code without throwing, so callers decide what counts as
            // reachable.
            return response.StatusCode;
        }

        public async UniTask<bool> DownloadFileAsync(string url, string destinationPath, IProgress<float> progress = null)
        {
            using var request = WebRequest.GetRequest(url);
            try
            {
                request.Headers.Add("x-api-key", APIKey);
                var response = await request.SendRequestForFileAsync(destinationPath, progress);
                return response.HadSuccessCode;
            }
            catch (Exception ex)
            {
                // Any failure, including the header add or the transfer itself, is rethrown as a
                // generic Exception with the original as InnerException. A request that completes
                // with a non-success code returns false instead.
                throw new Exception("Something went wrong while downloading the file.", ex);
            }
        }
        
        public async UniTask<PartnerFileDownloadLink> GetBrickDatabaseFileLinkAsync()
        {
            // Trimming trailing slashes avoids a doubled separator: an endpoint ending in "api/"
            // yields "api/OfficialBricks".
            var address = Endpoint.TrimEnd('/') + "/OfficialBricks";
            return await SimpleGetJsonResponse<PartnerFileDownloadLink>(address);
        }

        private async UniTask<IRequestResult> SendRequestWithApiKey(HttpMethod httpMethod, string url)
        {
            var request = _requestClient.CreateRequest(httpMethod, url);
            request.AddHeader("x-api-key", APIKey);
            return await request.SendAsync( default);
        }

        private async UniTask<T> SimpleGetJsonResponse<T>(string url)
        {
            var response = await SendRequestWithApiKey(HttpMethod.Get, url);
            // Only 200 counts as success. Any other code, including other 2xx codes, throws
            // HttpRequestException naming the URL and the code.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new HttpRequestException($"Failed to fetch data from {url}: {response.StatusCode}");
            }

            return JsonConvert.DeserializeObject<T>(await response.ReadContentAsStringAsync());
        }
    }
}
