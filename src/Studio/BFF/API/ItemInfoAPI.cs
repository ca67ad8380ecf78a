using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class ItemInfoAPI : IItemInfoAPI
    {
        /// <summary>
        /// Shared transport that sends every request built in this class; the constructor
        /// guarantees it is never null.
        /// </summary>
        private readonly IAPIClient _apiClient;

        /// <summary>
        /// Supplies the endpoint URLs, parameter formatting and the access token; the constructor
        /// guarantees it is never null.
        /// </summary>
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemInfoAPI"/> class
        /// using Configuration object
        /// </summary>
        /// <param name="apiClient"></param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public ItemInfoAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            // Failing here, rather than on the first request, means a half-built client can never
            // exist.
            this._apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            this._configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// Get the inventory for a specified item
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="itemType"></param>
        /// <param name="itemNumber"></param>
        /// <param name="breakMinifigures">Granular setting. Break down and list missing minifigures in a set. You still need &#x60;breakParts&#x3D;true&#x60; to return the minifigure parts. Use &#x60;breakMinifigures&#x3D;true&#x60; or &#x60;breakParts&#x3D;true&#x60; </param>
        /// <param name="breakParts">Granular setting. Recursively break down and list missing sets, minifigures, sub-sets. Use &#x60;breakMinifigures&#x3D;true&#x60; or &#x60;breakParts&#x3D;true&#x60; </param>
        /// <param name="breakSubsets">Granular setting. Recursively break down and list missing subsets. You still need &#x60;breakParts&#x3D;true&#x60; to return the subsets&#39; parts. Use &#x60;breakSubsets&#x3D;true&#x60; or &#x60;breakParts&#x3D;true&#x60; </param>
        /// <param name="includeVariants">Include variant items instead of their parent IDs. For example, a black shirt (311c09, 13877c09) will return instead the figure&#39;s variant ID (fig-002552), that includes this shirt. </param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of InventoriesResponseDTO</returns>
        public async UniTask<APIResponse<InventoriesResponseDTO>> GetInventoryAsync(ItemTypeDTO itemType, string itemNumber, bool? breakMinifigures = default, bool? breakParts = default, bool? breakSubsets = default, bool? includeVariants = default, CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'itemNumber' is set
            if (itemNumber == null)
                throw new APIException(400, "Missing required parameter 'itemNumber' when calling ItemInfoAPI->GetInventory");

            // A fresh options object per call keeps headers and parameters from leaking between
            // concurrent requests on the same instance.
            Studio.Common.Client.RequestOptions localVarRequestOptions = new Studio.Common.Client.RequestOptions();

            // Empty because this GET sends no body, so no Content-Type is chosen.
            string[] _contentTypes = new string[] {
            };

            string[] _accepts = new string[] {
                "application/json"
            };

            // The returned value is added only when not null, so an empty candidate list leaves
            // the header out entirely.
            string localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);

            string localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);

            // authentication (accessToken) required
            // bearer authentication required
            await this._configuration.PrepareAuthorizationAsync();

            // Both path parameters are formatted through the configuration, so enum and string
            // values follow the same rules as every other call.
            localVarRequestOptions.PathParameters.Add("itemType", Studio.Common.Client.ClientUtils.ParameterToString(itemType, _configuration)); // path parameter
            localVarRequestOptions.PathParameters.Add("itemNumber", Studio.Common.Client.ClientUtils.ParameterToString(itemNumber, _configuration)); // path parameter
            // Each optional flag is sent only when it has a value; leaving it null lets the server
            // apply its own default instead of forcing false.
            if (breakMinifigures != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "breakMinifigures", breakMinifigures, _configuration));
            if (breakParts != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "breakParts", breakParts, _configuration));
            if (breakSubsets != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "breakSubsets", breakSubsets, _configuration));
            if (includeVariants != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "includeVariants", includeVariants, _configuration));

            // make sure that any authorization header parameters are applied after any other headers
            // the access token has priority over any other authorization header
            if (!string.IsNullOrEmpty(this._configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                // Runs after PrepareAuthorizationAsync so the token read here is the one just
                // prepared; an empty token sends the request with no Authorization header.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this._configuration.AccessToken);
            }

            // The URL comes from configuration rather than a literal, and the itemType and
            // itemNumber path parameters are filled into it by the client.
            var localVarPath = this._configuration.GetInventoryUrl;
            var localVarMethod = HttpMethod.Get;

            // Cancellation is handed to the client; the token is not checked earlier, so
            // authorization preparation still runs even if it is already cancelled.
            var localVarResponse = await this._apiClient.RequestAsync<InventoriesResponseDTO>(localVarPath, localVarMethod, localVarRequestOptions, this._configuration, cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Batch query metainfo for list of given item IDs
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="itemIDsBatchQueryDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of MetaInfoBatchResponseDTO</returns>
        public async UniTask<APIResponse<MetaInfoBatchResponseDTO>> PostBatchMetaInfoQueryAsync(ItemIDsBatchQueryDTO itemIDsBatchQueryDTO, CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'itemIDsBatchQueryDTO' is set
            if (itemIDsBatchQueryDTO == null)
                throw new APIException(400, "Missing required parameter 'itemIDsBatchQueryDTO' when calling ItemInfoAPI->PostBatchMetaInfoQuery");

            // The null check above throws APIException with code 400 before any network work, so a
            // missing body never reaches the server.
            Studio.Common.Client.RequestOptions localVarRequestOptions = new Studio.Common.Client.RequestOptions();

            // JSON is listed first, so it is the type picked for the serialized body.
            string[] _contentTypes = new string[] {
                "application/json",
        "text/json",
        "application/*+json"
            };

            string[] _accepts = new string[] {
                "application/json"
            };

            string localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);

            string localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);

            // authentication (accessToken) required
            // bearer authentication required
            await this._configuration.PrepareAuthorizationAsync();

            // The DTO is attached as is; serialization happens later in the client, so changes
            // made to it before the await completes are still sent.
            localVarRequestOptions.Data = itemIDsBatchQueryDTO;

            // make sure that any authorization header parameters are applied after any other headers
            // the access token has priority over any other authorization header
            if (!string.IsNullOrEmpty(this._configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this._configuration.AccessToken);
            }

            // A POST with the item IDs in the body rather than the query, so the list length is
            // not bounded by URL length.
            var localVarPath = this._configuration.PostBatchMetaInfoQueryUrl;
            var localVarMethod = HttpMethod.Post;

            var localVarResponse = await this._apiClient.RequestAsync<MetaInfoBatchResponseDTO>(localVarPath, localVarMethod, localVarRequestOptions, this._configuration, cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Batch query for part color &lt;-&gt; BL and LDraw color code mappings and BL part number mapping based on Design ID and Color ID pairs. Returns BL and LDraw color code and BL part number mappings for a specified design ID - color ID pair.
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="partColorCodeMappingBatchRequestDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of PartColorCodeMappingBatchResponseDTO</returns>
        public async UniTask<APIResponse<PartColorCodeMappingBatchResponseDTO>> PostBatchPartColorCodeMappingsQueryAsync(PartColorCodeMappingBatchRequestDTO partColorCodeMappingBatchRequestDTO, CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'partColorCodeMappingBatchRequestDTO' is set
            if (partColorCodeMappingBatchRequestDTO == null)
                throw new APIException(400, "Missing required parameter 'partColorCodeMappingBatchRequestDTO' when calling ItemInfoAPI->PostBatchPartColorCodeMappingsQuery");

            // Same request shape as the meta-info batch: JSON body, JSON reply, bearer token.
            Studio.Common.Client.RequestOptions localVarRequestOptions = new Studio.Common.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json",
        "text/json",
        "application/*+json"
            };

            string[] _accepts = new string[] {
                "application/json"
            };

            string localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);

            string localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);

            // authentication (accessToken) required
            // bearer authentication required
            await this._configuration.PrepareAuthorizationAsync();

            // One request carries all design ID and colour ID pairs; the reply maps each pair to
            // its colour codes and part number.
            localVarRequestOptions.Data = partColorCodeMappingBatchRequestDTO;

            // make sure that any authorization header parameters are applied after any other headers
            // the access token has priority over any other authorization header
            if (!string.IsNullOrEmpty(this._configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this._configuration.AccessToken);
            }

            var localVarPath = this._configuration.PostBatchPartColorCodeMappingsQueryUrl;
            var localVarMethod = HttpMethod.Post;

            var localVarResponse = await this._apiClient.RequestAsync<PartColorCodeMappingBatchResponseDTO>(localVarPath, localVarMethod, localVarRequestOptions, this._configuration, cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Batch query for similar items for a list of given item IDs
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="itemIDsBatchQueryDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of SimilarItemsBatchResponseDTO</returns>
        public async UniTask<APIResponse<SimilarItemsBatchResponseDTO>> PostBatchSimilarItemsQueryAsync(ItemIDsBatchQueryDTO itemIDsBatchQueryDTO, CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'itemIDsBatchQueryDTO' is set
            if (itemIDsBatchQueryDTO == null)
                throw new APIException(400, "Missing required parameter 'itemIDsBatchQueryDTO' when calling ItemInfoAPI->PostBatchSimilarItemsQuery");

            // Same request shape as the meta-info batch, posted to the similar-items URL instead.
            Studio.Common.Client.RequestOptions localVarRequestOptions = new Studio.Common.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json",
        "text/json",
        "application/*+json"
            };

            string[] _accepts = new string[] {
                "application/json"
            };

            string localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);

            string localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);

            // authentication (accessToken) required
            // bearer authentication required
            await this._configuration.PrepareAuthorizationAsync();

            // Reuses the item-ID batch DTO, so the same object can be passed to both batch
            // queries.
            localVarRequestOptions.Data = itemIDsBatchQueryDTO;

            // make sure that any authorization header parameters are applied after any other headers
            // the access token has priority over any other authorization header
            if (!string.IsNullOrEmpty(this._configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this._configuration.AccessToken);
            }

            // Only the URL and the response type differ from PostBatchMetaInfoQueryAsync.
            var localVarPath = this._configuration.PostBatchSimilarItemsQueryUrl;
            var localVarMethod = HttpMethod.Post;

            var localVarResponse = await this._apiClient.RequestAsync<SimilarItemsBatchResponseDTO>(localVarPath, localVarMethod, localVarRequestOptions, this._configuration, cancellationToken);

            return localVarResponse;
        }
    }
}
