using System;
using System.Linq;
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
    public class LEGOSetsAPI : ILEGOSetsAPI
    {
        /// <summary>
        /// Shared transport that sends every request built in this class; the constructor
        /// guarantees it is never null.
        /// </summary>
        private readonly IAPIClient _apiClient;

        /// <summary>
        /// Supplies the endpoint URLs, parameter formatting and the access token for every set
        /// query.
        /// </summary>
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="LEGOSetsAPI"/> class
        /// using Configuration object
        /// </summary>
        /// <param name="apiClient"></param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public LEGOSetsAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            // Failing here, rather than on the first request, means a half-built client can never
            // exist.
            this._apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            this._configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// Get LEGO sets in a collection. For example, Owned LEGO sets.
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="pageNumber">For the first call, the pageKey parameter can be set to null. On subsequent calls, the value for the pageKey parameter is derived from a field named &#39;nextPage&#39; in the response body of the first page in the list. The &#39;nextPage&#39; field is a encoded relative URL. To obtain the parameter value, the nextPage value needs to be URL decoded in the response body. (optional, default to 1)</param>
        /// <param name="pageSize">Number of items per page. (optional)</param>
        /// <param name="category">Multiple categories can be put together, separated by \&quot;;\&quot;. For example \&quot;Trains;Speed Champions\&quot;. (optional)</param>
        /// <param name="sortType">Enumeration values defined for the name and fields names of LEGO sets that are supported for sorting. (optional)</param>
        /// <param name="sortOrder">Sorting order of the returned list. (optional)</param>
        /// <param name="minCompletenessRatio">Minimum set completeness percentage. Ratio of owned parts and the set parts count. (optional)</param>
        /// <param name="textFilter">A text filter to match with the set attributes, for example category, set name, etc. (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LEGOSetListResponseDTO</returns>
        public async UniTask<APIResponse<LEGOSetListResponseDTO>> GetCollectionLEGOSetsAsync(int? pageNumber = default, int? pageSize = default, string category = default, LEGOSetSortTypeDTO? sortType = default, SortOrderDTO? sortOrder = default, float? minCompletenessRatio = default, string textFilter = default, CancellationToken cancellationToken = default)
        {
            // No parameter is required, so a call with all defaults asks for the whole collection
            // with server-side defaults for paging and sorting.
            Studio.Common.Client.RequestOptions localVarRequestOptions = new Studio.Common.Client.RequestOptions();

            // Empty because this GET sends no body, so no Content-Type header is added.
            string[] _contentTypes = new string[] {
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

            // A null pageNumber is left out so the server default applies; the parameter summary
            // names that default as 1.
            if (pageNumber != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "pageNumber", pageNumber, _configuration));
            if (pageSize != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "pageSize", pageSize, _configuration));
            // Sent as a single string; several categories are joined with ";" by the caller, not
            // split here.
            if (category != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "category", category, _configuration));
            // Enum values are turned into text through the configuration, so the wire form depends
            // on its formatting rules.
            if (sortType != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "sortType", sortType, _configuration));
            if (sortOrder != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "sortOrder", sortOrder, _configuration));
            // Sent only when set; 0 is a real value and is sent, unlike null, which leaves the
            // filter off.
            if (minCompletenessRatio != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "minCompletenessRatio", minCompletenessRatio, _configuration));
            // An empty string is not null, so it is still sent as an empty textFilter.
            if (textFilter != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "textFilter", textFilter, _configuration));

            // make sure that any authorization header parameters are applied after any other headers
            // the access token has priority over any other authorization header
            if (!string.IsNullOrEmpty(this._configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                // Added last, so an Authorization header already present is kept and the token
                // only fills a gap; an empty token adds nothing.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this._configuration.AccessToken);
            }

            // The collection URL comes from configuration, so which collection is listed depends
            // on that URL and not on any argument here.
            var localVarPath = this._configuration.GetCollectionLEGOSetsUrl;
            var localVarMethod = HttpMethod.Get;

            var localVarResponse = await this._apiClient.RequestAsync<LEGOSetListResponseDTO>(localVarPath, localVarMethod, localVarRequestOptions, this._configuration, cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Get the category by string names
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LEGOSetCategoryListResponseDTO</returns>
        public async UniTask<APIResponse<LEGOSetCategoryListResponseDTO>> GetLEGOSetCategoriesAsync(CancellationToken cancellationToken = default)
        {
            // Takes no filters; the whole category list comes back in one response with no paging.
            Studio.Common.Client.RequestOptions localVarRequestOptions = new Studio.Common.Client.RequestOptions();

            // Empty because this GET sends no body.
            string[] _contentTypes = new string[] {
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

            // make sure that any authorization header parameters are applied after any other headers
            // the access token has priority over any other authorization header
            if (!string.IsNullOrEmpty(this._configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                // Added after PrepareAuthorizationAsync so a token refreshed there is the one
                // sent.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this._configuration.AccessToken);
            }

            var localVarPath = this._configuration.GetLEGOSetCategoriesUrl;
            var localVarMethod = HttpMethod.Get;

            var localVarResponse = await this._apiClient.RequestAsync<LEGOSetCategoryListResponseDTO>(localVarPath, localVarMethod, localVarRequestOptions, this._configuration, cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Get LEGO set instructions
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="setNumber"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LEGOSetInstructionsResponseDTO</returns>
        public async UniTask<APIResponse<LEGOSetInstructionsResponseDTO>> GetLEGOSetInstructionsAsync(string setNumber, CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'setNumber' is set
            if (setNumber == null)
                throw new APIException(400, "Missing required parameter 'setNumber' when calling LEGOSetsAPI->GetLEGOSetInstructions");

            // The null check above throws APIException with code 400 before any header or network
            // work; an empty setNumber is not rejected.
            Studio.Common.Client.RequestOptions localVarRequestOptions = new Studio.Common.Client.RequestOptions();

            string[] _contentTypes = new string[] {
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

            // The set number goes into the URL path, so it is formatted by the configuration and
            // filled into the template by the client.
            localVarRequestOptions.PathParameters.Add("setNumber", Studio.Common.Client.ClientUtils.ParameterToString(setNumber, _configuration)); // path parameter

            // make sure that any authorization header parameters are applied after any other headers
            // the access token has priority over any other authorization header
            if (!string.IsNullOrEmpty(this._configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this._configuration.AccessToken);
            }

            // The URL is a template read from configuration that holds the setNumber placeholder.
            var localVarPath = this._configuration.GetLEGOSetInstructionsUrl;
            var localVarMethod = HttpMethod.Get;

            var localVarResponse = await this._apiClient.RequestAsync<LEGOSetInstructionsResponseDTO>(localVarPath, localVarMethod, localVarRequestOptions, this._configuration, cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Get LEGO sets.
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="pageNumber">For the first call, the pageKey parameter can be set to null. On subsequent calls, the value for the pageKey parameter is derived from a field named &#39;nextPage&#39; in the response body of the first page in the list. The &#39;nextPage&#39; field is a encoded relative URL. To obtain the parameter value, the nextPage value needs to be URL decoded in the response body. (optional, default to 1)</param>
        /// <param name="pageSize">Number of items per page. (optional)</param>
        /// <param name="category">Multiple categories can be put together, separated by \&quot;;\&quot;. For example \&quot;Trains;Speed Champions\&quot;. (optional)</param>
        /// <param name="sortType">Enumeration values defined for the name and fields names of LEGO sets that are supported for sorting. (optional)</param>
        /// <param name="sortOrder">Sorting order of the returned list. (optional)</param>
        /// <param name="minCompletenessRatio">Minimum set completeness percentage. Ratio of owned parts and the set parts count. (optional)</param>
        /// <param name="textFilter">A text filter to match with the set attributes, for example category, set name, etc. (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LEGOSetListResponseDTO</returns>
        public async UniTask<APIResponse<LEGOSetListResponseDTO>> GetLEGOSetsAsync(int? pageNumber = default, int? pageSize = default, string category = default, LEGOSetSortTypeDTO? sortType = default, SortOrderDTO? sortOrder = default, float? minCompletenessRatio = default, string textFilter = default, CancellationToken cancellationToken = default)
        {
            // Same filter and paging set as the collection, popular and wanted queries; only the
            // URL differs.
            Studio.Common.Client.RequestOptions localVarRequestOptions = new Studio.Common.Client.RequestOptions();

            string[] _contentTypes = new string[] {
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

            // Query parameters are added only after authorization is prepared, but the order has
            // no effect on the request, only the header checks do.
            if (pageNumber != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "pageNumber", pageNumber, _configuration));
            if (pageSize != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "pageSize", pageSize, _configuration));
            if (category != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "category", category, _configuration));
            if (sortType != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "sortType", sortType, _configuration));
            if (sortOrder != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "sortOrder", sortOrder, _configuration));
            if (minCompletenessRatio != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "minCompletenessRatio", minCompletenessRatio, _configuration));
            if (textFilter != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "textFilter", textFilter, _configuration));

            // make sure that any authorization header parameters are applied after any other headers
            // the access token has priority over any other authorization header
            if (!string.IsNullOrEmpty(this._configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this._configuration.AccessToken);
            }

            // Same parameter handling as GetCollectionLEGOSetsAsync; only this URL differs.
            var localVarPath = this._configuration.GetLEGOSetsUrl;
            var localVarMethod = HttpMethod.Get;

            var localVarResponse = await this._apiClient.RequestAsync<LEGOSetListResponseDTO>(localVarPath, localVarMethod, localVarRequestOptions, this._configuration, cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Get popular LEGO sets.
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="pageNumber">For the first call, the pageKey parameter can be set to null. On subsequent calls, the value for the pageKey parameter is derived from a field named &#39;nextPage&#39; in the response body of the first page in the list. The &#39;nextPage&#39; field is a encoded relative URL. To obtain the parameter value, the nextPage value needs to be URL decoded in the response body. (optional, default to 1)</param>
        /// <param name="pageSize">Number of items per page. (optional)</param>
        /// <param name="category">Multiple categories can be put together, separated by \&quot;;\&quot;. For example \&quot;Trains;Speed Champions\&quot;. (optional)</param>
        /// <param name="sortType">Enumeration values defined for the name and fields names of LEGO sets that are supported for sorting. (optional)</param>
        /// <param name="sortOrder">Sorting order of the returned list. (optional)</param>
        /// <param name="minCompletenessRatio">Minimum set completeness percentage. Ratio of owned parts and the set parts count. (optional)</param>
        /// <param name="textFilter">A text filter to match with the set attributes, for example category, set name, etc. (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LEGOSetListResponseDTO</returns>
        public async UniTask<APIResponse<LEGOSetListResponseDTO>> GetPopularLEGOSetsAsync(int? pageNumber = default, int? pageSize = default, string category = default, LEGOSetSortTypeDTO? sortType = default, SortOrderDTO? sortOrder = default, float? minCompletenessRatio = default, string textFilter = default, CancellationToken cancellationToken = default)
        {
            // Same filter and paging set as the other list queries; the popular list differs only
            // by URL.
            Studio.Common.Client.RequestOptions localVarRequestOptions = new Studio.Common.Client.RequestOptions();

            string[] _contentTypes = new string[] {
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

            if (pageNumber != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "pageNumber", pageNumber, _configuration));
            if (pageSize != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "pageSize", pageSize, _configuration));
            if (category != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "category", category, _configuration));
            if (sortType != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "sortType", sortType, _configuration));
            if (sortOrder != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "sortOrder", sortOrder, _configuration));
            if (minCompletenessRatio != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "minCompletenessRatio", minCompletenessRatio, _configuration));
            if (textFilter != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "textFilter", textFilter, _configuration));

            // make sure that any authorization header parameters are applied after any other headers
            // the access token has priority over any other authorization header
            if (!string.IsNullOrEmpty(this._configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this._configuration.AccessToken);
            }

            // Any change to paging or filter handling should be made in all four list methods,
            // which build the query the same way.
            var localVarPath = this._configuration.GetPopularLEGOSetsUrl;
            var localVarMethod = HttpMethod.Get;

            var localVarResponse = await this._apiClient.RequestAsync<LEGOSetListResponseDTO>(localVarPath, localVarMethod, localVarRequestOptions, this._configuration, cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Get wanted LEGO sets.
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="pageNumber">For the first call, the pageKey parameter can be set to null. On subsequent calls, the value for the pageKey parameter is derived from a field named &#39;nextPage&#39; in the response body of the first page in the list. The &#39;nextPage&#39; field is a encoded relative URL. To obtain the parameter value, the nextPage value needs to be URL decoded in the response body. (optional, default to 1)</param>
        /// <param name="pageSize">Number of items per page. (optional)</param>
        /// <param name="category">Multiple categories can be put together, separated by \&quot;;\&quot;. For example \&quot;Trains;Speed Champions\&quot;. (optional)</param>
        /// <param name="sortType">Enumeration values defined for the name and fields names of LEGO sets that are supported for sorting. (optional)</param>
        /// <param name="sortOrder">Sorting order of the returned list. (optional)</param>
        /// <param name="minCompletenessRatio">Minimum set completeness percentage. Ratio of owned parts and the set parts count. (optional)</param>
        /// <param name="textFilter">A text filter to match with the set attributes, for example category, set name, etc. (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LEGOSetListResponseDTO</returns>
        public async UniTask<APIResponse<LEGOSetListResponseDTO>> GetWantedLEGOSetsAsync(int? pageNumber = default, int? pageSize = default, string category = default, LEGOSetSortTypeDTO? sortType = default, SortOrderDTO? sortOrder = default, float? minCompletenessRatio = default, string textFilter = default, CancellationToken cancellationToken = default)
        {
            // Same filter and paging set as the other list queries; the wanted list differs only
            // by URL.
            Studio.Common.Client.RequestOptions localVarRequestOptions = new Studio.Common.Client.RequestOptions();

            string[] _contentTypes = new string[] {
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

            if (pageNumber != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "pageNumber", pageNumber, _configuration));
            if (pageSize != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "pageSize", pageSize, _configuration));
            if (category != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "category", category, _configuration));
            if (sortType != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "sortType", sortType, _configuration));
            if (sortOrder != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "sortOrder", sortOrder, _configuration));
            if (minCompletenessRatio != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "minCompletenessRatio", minCompletenessRatio, _configuration));
            if (textFilter != null)
                localVarRequestOptions.QueryParameters.Add(Studio.Common.Client.ClientUtils.ParameterToMultiMap("", "textFilter", textFilter, _configuration));

            // make sure that any authorization header parameters are applied after any other headers
            // the access token has priority over any other authorization header
            if (!string.IsNullOrEmpty(this._configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this._configuration.AccessToken);
            }

            // Same parameter handling as GetCollectionLEGOSetsAsync; only this URL differs.
            var localVarPath = this._configuration.GetWantedLEGOSetsUrl;
            var localVarMethod = HttpMethod.Get;

            var localVarResponse = await this._apiClient.RequestAsync<LEGOSetListResponseDTO>(localVarPath, localVarMethod, localVarRequestOptions, this._configuration, cancellationToken);

            return localVarResponse;
        }
    }
}
