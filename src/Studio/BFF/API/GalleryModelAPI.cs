/*
 * Wraps the gallery model endpoints, mapping each method's arguments onto request options and
 * passing them to IAPIClient.RequestAsync with the matching URL and HTTP method from the
 * configuration. Every call starts from CreateOptionsAsync, which awaits the configuration's
 * authorization preparation before reading its token, so no request goes out before that step
 * completes. The list methods share AddListQuery for paging, sorting, date and visibility filters
 * and search text. Model ids and the category travel as path parameters, while id lists, keys and
 * filters go in the query. Only PutModelIsLikedAsync sends a body, and only PostUploadModelAsync
 * checks an argument before the request.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// Gallery model endpoints: lists, details, files, likes, views and uploads. URLs come from
    /// the configuration; every call carries the bearer token when one is set.
    /// </summary>
    public class GalleryModelAPI : IGalleryModelAPI
    {
        /// <summary>
        /// Used by every request; the configuration supplies the URLs, the authorization
        /// preparation and the token.
        /// </summary>
        private readonly IAPIClient _apiClient;
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Both dependencies are required: a null one throws ArgumentNullException at construction,
        /// so the request methods never check them.
        /// </summary>
        public GalleryModelAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public async UniTask<APIResponse<GalleryModelListResponseDTO>> GetGalleryModelsAsync(int page, int pageSize, GalleryCategoryFilterDTO category, GalleryPublishDateFilterDTO? galleryPublishDateFilter = null, GalleryModelSortTypeDTO? sortType = null, SortOrderDTO? sortOrder = null, GalleryVisibilityFilterDTO? visibilityFilter = null, string searchText = null, CancellationToken cancellationToken = default)
        {
            var options = await CreateOptionsAsync();
            // The category is a required path parameter here, whereas GetMyLikedModelsAsync sends
            // an optional galleryCategoryFilter in the query.
            options.PathParameters.Add("category", ClientUtils.ParameterToString(category, _configuration));
            AddListQuery(options, page, pageSize, galleryPublishDateFilter, sortType, sortOrder, visibilityFilter, searchText);
            return await _apiClient.RequestAsync<GalleryModelListResponseDTO>(_configuration.GetGalleryModelsUrl, HttpMethod.Get, options, _configuration, cancellationToken);
        }

        public async UniTask<APIResponse<GalleryModelDetailsResponseDTO>> GetModelDetailsAsync(int modelId, CancellationToken cancellationToken = default)
        {
            var options = await CreateOptionsAsync();
            // modelId goes in the path; the single-model reads send no query parameters.
            options.PathParameters.Add("modelId", ClientUtils.ParameterToString(modelId, _configuration));
            return await _apiClient.RequestAsync<GalleryModelDetailsResponseDTO>(_configuration.GetModelDetailsUrl, HttpMethod.Get, options, _configuration, cancellationToken);
        }

        public async UniTask<APIResponse<ModelFileResponseDTO>> GetModelFileAsync(int modelId, CancellationToken cancellationToken = default)
        {
            var options = await CreateOptionsAsync();
            options.PathParameters.Add("modelId", ClientUtils.ParameterToString(modelId, _configuration));
            return await _apiClient.RequestAsync<ModelFileResponseDTO>(_configuration.GetModelFileUrl, HttpMethod.Get, options, _configuration, cancellationToken);
        }

        public async UniTask<APIResponse<ModelLikedResponseDTO>> GetModelIsLikedAsync(int modelId, CancellationToken cancellationToken = default)
        {
            var options = await CreateOptionsAsync();
            options.PathParameters.Add("modelId", ClientUtils.ParameterToString(modelId, _configuration));
            return await _apiClient.RequestAsync<ModelLikedResponseDTO>(_configuration.GetModelIsLikedUrl, HttpMethod.Get, options, _configuration, cancellationToken);
        }

        /// <summary>
        /// Each id is its own "modelIds" query pair.
        /// </summary>
        public async UniTask<APIResponse<ModelsLikedResponseDTO>> GetModelsAreLikedAsync(List<int> modelIds = null, CancellationToken cancellationToken = default)
        {
            var options = await CreateOptionsAsync();
            // A null list sends the request with no ids at all; an empty list is still passed to
            // ParameterToMultiMap.
            if (modelIds != null)
                options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("multi", "modelIds", modelIds, _configuration));
            return await _apiClient.RequestAsync<ModelsLikedResponseDTO>(_configuration.GetModelsAreLikedUrl, HttpMethod.Get, options, _configuration, cancellationToken);
        }

        public async UniTask<APIResponse<GalleryModelListResponseDTO>> GetMyGalleryModelsAsync(int page, int pageSize, MyGalleryModelSortTypeDTO? sortType = null, SortOrderDTO? sortOrder = null, MyGalleryModelPublishStatusDTO? publishStatus = null, CancellationToken cancellationToken = default)
        {
            var options = await CreateOptionsAsync();
            // page and pageSize are always sent, even as 0. This list has no date, visibility or
            // search filters and uses its own sort and publish status types.
            options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "page", page, _configuration));
            options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "pageSize", pageSize, _configuration));
            if (sortType != null)
                options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "sortType", sortType, _configuration));
            if (sortOrder != null)
                options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "sortOrder", sortOrder, _configuration));
            if (publishStatus != null)
                options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "publishStatus", publishStatus, _configuration));
            return await _apiClient.RequestAsync<GalleryModelListResponseDTO>(_configuration.GetMyGalleryModelsUrl, HttpMethod.Get, options, _configuration, cancellationToken);
        }

        public async UniTask<APIResponse<GalleryModelListResponseDTO>> GetMyLikedModelsAsync(int page, int pageSize, GalleryPublishDateFilterDTO? galleryPublishDateFilter = null, GalleryModelSortTypeDTO? sortType = null, SortOrderDTO? sortOrder = null, GalleryVisibilityFilterDTO? visibilityFilter = null, GalleryCategoryFilterDTO? galleryCategoryFilter = null, string searchText = null, CancellationToken cancellationToken = default)
        {
            var options = await CreateOptionsAsync();
            // The shared list query comes first and the category filter is appended after it, so
            // this query can carry one more parameter than the staff-picks one.
            AddListQuery(options, page, pageSize, galleryPublishDateFilter, sortType, sortOrder, visibilityFilter, searchText);
            if (galleryCategoryFilter != null)
                options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "galleryCategoryFilter", galleryCategoryFilter, _configuration));
            return await _apiClient.RequestAsync<GalleryModelListResponseDTO>(_configuration.GetMyLikedModelsUrl, HttpMethod.Get, options, _configuration, cancellationToken);
        }

        public async UniTask<APIResponse<GalleryModelListResponseDTO>> GetStaffPicksGalleryModelsAsync(int page, int pageSize, GalleryPublishDateFilterDTO? galleryPublishDateFilter = null, GalleryModelSortTypeDTO? sortType = null, SortOrderDTO? sortOrder = null, GalleryVisibilityFilterDTO? visibilityFilter = null, string searchText = null, CancellationToken cancellationToken = default)
        {
            var options = await CreateOptionsAsync();
            // The same query as the liked list without a category, since staff picks take no
            // category argument.
            AddListQuery(options, page, pageSize, galleryPublishDateFilter, sortType, sortOrder, visibilityFilter, searchText);
            return await _apiClient.RequestAsync<GalleryModelListResponseDTO>(_configuration.GetStaffPicksGalleryModelsUrl, HttpMethod.Get, options, _configuration, cancellationToken);
        }

        public async UniTask<APIResponse<UploadModelURLResponseDTO>> GetUploadModelURLResponseAsync(CancellationToken cancellationToken = default)
        {
            var options = await CreateOptionsAsync();
            // Sends only the shared Accept and Authorization headers.
            return await _apiClient.RequestAsync<UploadModelURLResponseDTO>(_configuration.GetUploadModelURLResponseUrl, HttpMethod.Get, options, _configuration, cancellationToken);
        }

        public async UniTask<APIResponse<object>> PostModelViewAsync(int modelId, CancellationToken cancellationToken = default)
        {
            var options = await CreateOptionsAsync();
            options.PathParameters.Add("modelId", ClientUtils.ParameterToString(modelId, _configuration));
            // A POST with no body; the response is typed as object, so callers get no model data
            // back.
            return await _apiClient.RequestAsync<object>(_configuration.PostModelViewUrl, HttpMethod.Post, options, _configuration, cancellationToken);
        }

        /// <summary>
        /// Registers an uploaded file (by the key the upload URL answer gave) as a model.
        /// </summary>
        public async UniTask<APIResponse<UploadedModelDTO>> PostUploadModelAsync(string key, string modelName, CancellationToken cancellationToken = default)
        {
            // Only null is refused, with status 400, before CreateOptionsAsync runs, so no
            // authorization preparation happens; an empty key is still sent.
            if (key == null)
                throw new APIException(400, "Missing required parameter 'key' when calling GalleryModelAPI->PostUploadModel");

            var options = await CreateOptionsAsync();
            options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "key", key, _configuration));
            // Unlike searchText, modelName is checked only for null, so an empty name is still
            // sent as a parameter.
            if (modelName != null)
                options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "modelName", modelName, _configuration));
            return await _apiClient.RequestAsync<UploadedModelDTO>(_configuration.PostUploadModelUrl, HttpMethod.Post, options, _configuration, cancellationToken);
        }

        /// <summary>
        /// The new like state goes as JSON body (true or false).
        /// </summary>
        public async UniTask<APIResponse<object>> PutModelIsLikedAsync(int modelId, bool? body = null, CancellationToken cancellationToken = default)
        {
            var options = await CreateOptionsAsync();
            // Declares the body as JSON; body is the nullable bool as given, so a call without it
            // leaves Data null.
            options.HeaderParameters.Add("Content-Type", ClientUtils.SelectHeaderContentType(new[] { "application/json" }));
            options.PathParameters.Add("modelId", ClientUtils.ParameterToString(modelId, _configuration));
            options.Data = body;
            return await _apiClient.RequestAsync<object>(_configuration.PutModelIsLikedUrl, HttpMethod.Put, options, _configuration, cancellationToken);
        }

        /// <summary>
        /// Options asking for JSON, with the bearer token prepared by the configuration.
        /// </summary>
        private async UniTask<RequestOptions> CreateOptionsAsync()
        {
            var options = new RequestOptions();
            var accept = ClientUtils.SelectHeaderAccept(new[] { "application/json" });
            if (accept != null)
                options.HeaderParameters.Add("Accept", accept);

            // Preparation is awaited before AccessToken is read, so the header uses the token as
            // it stands afterward. With a null or empty token, no Authorization header is added.
            await _configuration.PrepareAuthorizationAsync();
            if (!string.IsNullOrEmpty(_configuration.AccessToken))
                options.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);

            return options;
        }

        /// <summary>
        /// Paging, filter and sort query of the model lists; unset filters are left out.
        /// </summary>
        private void AddListQuery(RequestOptions options, int page, int pageSize, GalleryPublishDateFilterDTO? galleryPublishDateFilter, GalleryModelSortTypeDTO? sortType, SortOrderDTO? sortOrder, GalleryVisibilityFilterDTO? visibilityFilter, string searchText)
        {
            // page and pageSize are always added; each remaining value is added only when set.
            options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "page", page, _configuration));
            options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "pageSize", pageSize, _configuration));
            if (galleryPublishDateFilter != null)
                options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "galleryPublishDateFilter", galleryPublishDateFilter, _configuration));
            if (sortType != null)
                options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "sortType", sortType, _configuration));
            if (sortOrder != null)
                options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "sortOrder", sortOrder, _configuration));
            if (visibilityFilter != null)
                options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "visibilityFilter", visibilityFilter, _configuration));
            // IsNullOrEmpty rather than a null check, so an empty search string is left out just
            // like a missing one.
            if (!string.IsNullOrEmpty(searchText))
                options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "searchText", searchText, _configuration));
        }
    }
}
