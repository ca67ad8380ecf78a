using Cysharp.Threading.Tasks;
using System;
using System.Threading;
using Studio.Common.Client;
using Studio.BFF.Model;

#nullable enable

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to cover GalleryActivities features
    /// </summary>
    public interface IGalleryActivitiesAPI
    {
        /// <summary>
        /// Gets all the gallery activities
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="GalleryActivityListResponseDTO"/>)</returns>
        UniTask<APIResponse<GalleryActivityListResponseDTO>> GetActivitiesAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets all the gallery models that were part of a particular gallery activity
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="eventId">Gallery activity ID</param>
        /// <param name="page">Which page number</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="galleryPublishDateFilter">Publish date filter. 0 = Past or Current, 1 = Past Only</param>
        /// <param name="sortType">Sort by Type. 0 = Most Recent, 1 = Most Viewed, 2 = Most Liked</param>
        /// <param name="sortOrder">Sort order. 0 = Ascending, 1 = Descending</param>
        /// <param name="searchText">User Search Text</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="GalleryModelListResponseDTO"/>)</returns>
        UniTask<APIResponse<GalleryModelListResponseDTO>> GetActivityModelsAsync(int eventId, int? page = null, int? pageSize = null, GalleryPublishDateFilterDTO? galleryPublishDateFilter = null, GalleryModelSortTypeDTO? sortType = null, SortOrderDTO? sortOrder = null, string? searchText = null, CancellationToken cancellationToken = default);
    }
}
