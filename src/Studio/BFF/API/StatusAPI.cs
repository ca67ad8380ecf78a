using System;

using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Studio.Common.Client;
using Studio.BFF.Model;
using Cysharp.Threading.Tasks;

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class StatusAPI : IStatusAPI
    {
        /// <summary>
        /// Request sender and configuration are fixed at construction; both are guaranteed non-null
        /// for the life of the instance.
        /// </summary>
        private readonly IAPIClient _apiClient;
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Instantiates a new instance of the <see cref="StatusAPI"/> class.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        /// <param name="apiClient"> The client interface for asynchronous API access.</param>
        /// <param name="configuration">APIConfiguration.</param>
        public StatusAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            // Null arguments fail here at construction rather than later at the first request.
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }
 
        /// <summary>
        /// Returns the status of the Privinex API
        ///
        /// <remarks>
        /// Returns the \&quot;status\&quot; field from GET /status. This field indicates whether the Privinex API is online or not.
        /// </remarks>
        /// </summary>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>Returns an instance of APIResponse</returns>
        public async UniTask<APIResponse<APIStatusResponseDTO>> GetAPIStatusAsync(CancellationToken cancellationToken = default)
        {

            // A fresh options object per call, so headers never carry over between requests.
            RequestOptions localVarRequestOptions = new RequestOptions();

            // The status GET sends no body, so no content type is offered.
            string[] _contentTypes = new string[] {
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // The Content-Type header is added only when a type is selected; with the empty list
            // above, none is expected.
            var localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);

            var localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);

            // This call awaits authorization preparation even for the status check, so it may wait
            // on token work before the request goes out.
            await _configuration.PrepareAuthorizationAsync();
            // A bearer header is added only for a non-empty token; without one the status request
            // is sent unauthenticated.
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // make the HTTP request
            return await _apiClient.RequestAsync<APIStatusResponseDTO>(_configuration.GetAPIStatusUrl, System.Net.Http.HttpMethod.Get, localVarRequestOptions, _configuration, cancellationToken);
        }

    }
}
