using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Threading;
using Studio.Common.Client;
using Studio.BFF.Model;

#nullable enable

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to interact with the API
    /// </summary>
    public interface IGalleryModelAPI
    {
        /// <summary>
        /// Gets gallery models
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="page">Which page number</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="category">Category. 0 = All, 1 = Bulk Builds, 2 = Creepy, 3 = Custom, 4 = Cutie Cuddlies, 5 = Food, 6 = Futuristic, 7 = Imaginary, 8 = Junkyard, 9 = LEGO Parts, 10 = Non-LEGO Parts, 11 = Playground, 12 = Spooky, 13 = Vehicles</param>
        /// <param name="galleryPublishDateFilter"> (optional, default to 0)  Publish date filter. 0 = Past or Current, 1 = Past Only</param>
        /// <param name="sortType"> (optional, default to 0)  Sort by Type. 0 = Most Recent, 1 = Most Viewed, 2 = Most Liked</param>
        /// <param name="sortOrder"> (optional, default to 1)  Sort order. 0 = Ascending, 1 = Descending</param>
        /// <param name="visibilityFilter"> (optional, default to 0)  Visibility</param>
        /// <param name="searchText">User Search Text</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="GalleryModelListResponseDTO"/>)</returns>
        UniTask<APIResponse<GalleryModelListResponseDTO>> GetGalleryModelsAsync(int page, int pageSize, GalleryCategoryFilterDTO category, GalleryPublishDateFilterDTO? galleryPublishDateFilter = null, GalleryModelSortTypeDTO? sortType = null, SortOrderDTO? sortOrder = null, GalleryVisibilityFilterDTO? visibilityFilter = null, string? searchText = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a gallery model&#39;s details based on the provided model ID
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="modelId">Model ID</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="GalleryModelDetailsResponseDTO"/>)</returns>
        UniTask<APIResponse<GalleryModelDetailsResponseDTO>> GetModelDetailsAsync(int modelId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a signed URL of a model file for downloading
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="modelId">Model ID</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="ModelFileResponseDTO"/>)</returns>
        UniTask<APIResponse<ModelFileResponseDTO>> GetModelFileAsync(int modelId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets whether a model is liked or not by the current account
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="modelId">Model ID</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="ModelLikedResponseDTO"/>)</returns>
        UniTask<APIResponse<ModelLikedResponseDTO>> GetModelIsLikedAsync(int modelId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Batch query of models if they are liked by the current account
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="modelIds"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="ModelsLikedResponseDTO"/>)</returns>
        UniTask<APIResponse<ModelsLikedResponseDTO>> GetModelsAreLikedAsync(List<int>? modelIds = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets gallery models for the current account
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="page">Which page number</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="sortType"> (optional, default to 0)  Sort by Type. 0 = Most Recent, 1 = Most Viewed, 2 = Most Liked</param>
        /// <param name="sortOrder"> (optional, default to 1)  Sort order. 0 = Ascending, 1 = Descending</param>
        /// <param name="publishStatus"> (optional, default to 0)  Filter by publish status (Only used in Studio)  - 0: AllMyModels - 1: PublishedModels - 2: UnPublishedModels</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="GalleryModelListResponseDTO"/>)</returns>
        UniTask<APIResponse<GalleryModelListResponseDTO>> GetMyGalleryModelsAsync(int page, int pageSize, MyGalleryModelSortTypeDTO? sortType = null, SortOrderDTO? sortOrder = null, MyGalleryModelPublishStatusDTO? publishStatus = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the list of gallery models that the current account has liked
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="page">Which page number</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="galleryPublishDateFilter"> (optional, default to 0)  Publish date filter. 0 = Past or Current, 1 = Past Only</param>
        /// <param name="sortType"> (optional, default to 0)  Sort by Type. 0 = Most Recent, 1 = Most Viewed, 2 = Most Liked</param>
        /// <param name="sortOrder"> (optional, default to 1)  Sort order. 0 = Ascending, 1 = Descending</param>
        /// <param name="visibilityFilter"> (optional, default to 2147483647)  Visibility</param>
        /// <param name="galleryCategoryFilter"> (optional, default to 0)  Category. 0 = All, 1 = Bulk Builds, 2 = Creepy, 3 = Custom, 4 = Cutie Cuddlies, 5 = Food, 6 = Futuristic, 7 = Imaginary, 8 = Junkyard, 9 = LEGO Parts, 10 = Non-LEGO Parts, 11 = Playground, 12 = Spooky, 13 = Vehicles</param>
        /// <param name="searchText">User Search Text</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="GalleryModelListResponseDTO"/>)</returns>
        UniTask<APIResponse<GalleryModelListResponseDTO>> GetMyLikedModelsAsync(int page, int pageSize, GalleryPublishDateFilterDTO? galleryPublishDateFilter = null, GalleryModelSortTypeDTO? sortType = null, SortOrderDTO? sortOrder = null, GalleryVisibilityFilterDTO? visibilityFilter = null, GalleryCategoryFilterDTO? galleryCategoryFilter = null, string? searchText = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the list of staff picks gallery models
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="page">Which page number</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="galleryPublishDateFilter"> (optional, default to 0)  Publish date filter. 0 = Past or Current, 1 = Past Only</param>
        /// <param name="sortType"> (optional, default to 0)  Sort by Type. 0 = Most Recent, 1 = Most Viewed, 2 = Most Liked</param>
        /// <param name="sortOrder"> (optional, default to 1)  Sort order. 0 = Ascending, 1 = Descending</param>
        /// <param name="visibilityFilter"> (optional, default to 0)  Visibility</param>
        /// <param name="searchText">User Search Text</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="GalleryModelListResponseDTO"/>)</returns>
        UniTask<APIResponse<GalleryModelListResponseDTO>> GetStaffPicksGalleryModelsAsync(int page, int pageSize, GalleryPublishDateFilterDTO? galleryPublishDateFilter = null, GalleryModelSortTypeDTO? sortType = null, SortOrderDTO? sortOrder = null, GalleryVisibilityFilterDTO? visibilityFilter = null, string? searchText = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the Upload Model response
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="UploadModelURLResponseDTO"/>)</returns>
        UniTask<APIResponse<UploadModelURLResponseDTO>> GetUploadModelURLResponseAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Sends a view for the particular model (and the current account).
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="modelId">Model ID</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse</returns>
        UniTask<APIResponse<object>> PostModelViewAsync(int modelId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the Upload Model response.
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="key">unique key used to retrieve uploaded model for the client</param>
        /// <param name="modelName">name of the created model</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="UploadedModelDTO"/>)</returns>
        UniTask<APIResponse<UploadedModelDTO>> PostUploadModelAsync(string key, string? modelName, CancellationToken cancellationToken = default);

        /// <summary>
        /// Change the &quot;Liked&quot; status of a particular model, for the current account
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="modelId">Model ID</param>
        /// <param name="body"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse</returns>
        UniTask<APIResponse<object>> PutModelIsLikedAsync(int modelId, bool? body = null, CancellationToken cancellationToken = default);
    }
}
