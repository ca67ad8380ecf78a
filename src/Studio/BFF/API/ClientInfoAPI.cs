using Studio.Common.Client;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Studio.BFF.Model;

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class ClientInfoAPI : IClientInfoAPI
    {
        /// <summary>
        /// Shares the client-and-configuration pattern of the other API classes.
        /// </summary>
        private readonly IAPIClient _apiClient;
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientInfoAPI"/> class
        /// using Configuration object
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public ClientInfoAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            // Null dependencies fail at construction, not on the first request.
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// Fetches client's IP address
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task&lt;ClientPublicIPAddressResponseDTO&gt;</returns>
        public async Cysharp.Threading.Tasks.UniTask<APIResponse<ClientPublicIPAddressResponseDTO>> GetClientIPAddressAsync(CancellationToken cancellationToken = default)
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Authorization preparation must finish before AccessToken is read, so the token check
            // below sees its current value.
            await _configuration.PrepareAuthorizationAsync();
            // The bearer header is added only when a token is present and no Authorization header
            // was already set. With no token, the request is sent unauthenticated.
            if (!String.IsNullOrEmpty(this._configuration.AccessToken) && localVarRequestOptions.HeaderParameters.ContainsKey("Authorization") == false)
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this._configuration.AccessToken);

            // make the HTTP request
            var localVarUri = _configuration.GetClientIPAddressUrl;
            var localVarRequestMethod = HttpMethod.Get;

            // The request is started here and awaited on return; the effect is the same as
            // awaiting it directly.
            var localVarResponse = _apiClient.RequestAsync<ClientPublicIPAddressResponseDTO>(localVarUri, localVarRequestMethod, localVarRequestOptions, _configuration, cancellationToken);

            return await localVarResponse;

        }

    }
}
