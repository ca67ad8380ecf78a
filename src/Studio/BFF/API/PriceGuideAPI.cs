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
    public class PriceGuideAPI : IPriceGuideAPI
    {
        /// <summary>
        /// Request sender and configuration are fixed at construction; both are guaranteed non-null
        /// for the life of the instance.
        /// </summary>
        private readonly IAPIClient _apiClient;
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Instantiates a new instance of the <see cref="PriceGuideAPI"/> class.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        /// <param name="apiClient"> The client interface for asynchronous API access.</param>
        /// <param name="configuration">APIConfiguration.</param>
        public PriceGuideAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            // Null arguments fail here at construction rather than later at the first request.
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }
 
        /// <summary>
        /// Returns pricing information for the given queries as a list
        ///
        /// <remarks>
        /// Returns pricing information for the given queries as a list.
        /// </remarks>
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="priceGuideBatchQueryDTO"></param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>Returns an instance of APIResponse</returns>
        public async UniTask<APIResponse<PriceGuideBatchResponseDTO>> PostBatchPriceGuideQueryAsync(PriceGuideBatchQueryDTO priceGuideBatchQueryDTO, CancellationToken cancellationToken = default)
        {

            // verify the required parameter 'priceGuideBatchQueryDTO' is set
            if (priceGuideBatchQueryDTO == null)
                throw new APIException(400, "Missing required parameter 'priceGuideBatchQueryDTO' when calling PriceGuideAPI->PostBatchPriceGuideQuery");

            // Built only after the null check above, so a missing query fails with status 400
            // before any authorization or network work.
            RequestOptions localVarRequestOptions = new RequestOptions();

            // The JSON body may go out under any of these types; the selected one becomes the
            // Content-Type header.
            string[] _contentTypes = new string[] {
                "application/json",
                "text/json",
                "application/*+json"
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // The Content-Type header is skipped if no type is selected.
            var localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);

            var localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);

            // Authorization is prepared before AccessToken is read below; reversing these could
            // attach an old or empty token.
            await _configuration.PrepareAuthorizationAsync();
            // The query object itself becomes the request body; the request sender serializes it.
            localVarRequestOptions.Data = priceGuideBatchQueryDTO;
            // A bearer header is added only for a non-empty token, and an Authorization header
            // that is already present is kept.
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // make the HTTP request
            return await _apiClient.RequestAsync<PriceGuideBatchResponseDTO>(_configuration.PostBatchPriceGuideQueryUrl, System.Net.Http.HttpMethod.Post, localVarRequestOptions, _configuration, cancellationToken);
        }

    }
}
