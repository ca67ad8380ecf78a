/*
 * Wraps the gallery activity endpoints, turning method arguments into request options and handing
 * them to the API client. Each call first builds fresh options in CreateOptionsAsync, which asks
 * for JSON and attaches the bearer token. It then adds its own path and query values and awaits
 * IAPIClient.RequestAsync with a URL taken from the configuration. Optional arguments left null,
 * and empty search text, are left out of the query entirely.
 */
using System;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// Gallery activity endpoints: the activities and the models entered in one.
    /// </summary>
    public class GalleryActivitiesAPI : IGalleryActivitiesAPI
    {
        private readonly IAPIClient _apiClient;
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Both dependencies are required: a null one throws ArgumentNullException at construction,
        /// so later calls never check them.
        /// </summary>
        public GalleryActivitiesAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public async UniTask<APIResponse<GalleryActivityListResponseDTO>> GetActivitiesAsync(CancellationToken cancellationToken = default)
        {
            var options = await CreateOptionsAsync();
            // Takes nothing besides the token, so the request carries only the Accept and
            // Authorization headers.
            return await _apiClient.RequestAsync<GalleryActivityListResponseDTO>(_configuration.GetActivitiesUrl, HttpMethod.Get, options, _configuration, cancellationToken);
        }

        public async UniTask<APIResponse<GalleryModelListResponseDTO>> GetActivityModelsAsync(int eventId, int? page = null, int? pageSize = null, GalleryPublishDateFilterDTO? galleryPublishDateFilter = null, GalleryModelSortTypeDTO? sortType = null, SortOrderDTO? sortOrder = null, string searchText = null, CancellationToken cancellationToken = default)
        {
            var options = await CreateOptionsAsync();
            // eventId is always sent as a path parameter; the remaining arguments become query
            // parameters, each added only when set.
            options.PathParameters.Add("eventId", ClientUtils.ParameterToString(eventId, _configuration));
            if (page != null)
                options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "page", page, _configuration));
            if (pageSize != null)
                options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "pageSize", pageSize, _configuration));
            if (galleryPublishDateFilter != null)
                options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "galleryPublishDateFilter", galleryPublishDateFilter, _configuration));
            if (sortType != null)
                options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "sortType", sortType, _configuration));
            if (sortOrder != null)
                options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "sortOrder", sortOrder, _configuration));
            // Empty text is treated like null, so a blank search adds no searchText parameter.
            if (!string.IsNullOrEmpty(searchText))
                options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "searchText", searchText, _configuration));
            return await _apiClient.RequestAsync<GalleryModelListResponseDTO>(_configuration.GetActivityModelsUrl, HttpMethod.Get, options, _configuration, cancellationToken);
        }

        /// <summary>
        /// Options asking for JSON, with the bearer token prepared by the configuration.
        /// </summary>
        private async UniTask<RequestOptions> CreateOptionsAsync()
        {
            var options = new RequestOptions();
            var accept = ClientUtils.SelectHeaderAccept(new[] { "application/json" });
            // SelectHeaderAccept may answer null, in which case the request has no Accept header.
            if (accept != null)
                options.HeaderParameters.Add("Accept", accept);

            // Preparation is awaited before AccessToken is read, so the header uses the token as
            // it stands afterward. When the token is null or empty, no Authorization header is
            // sent.
            await _configuration.PrepareAuthorizationAsync();
            if (!string.IsNullOrEmpty(_configuration.AccessToken))
                options.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);

            return options;
        }
    }
}
