using Cysharp.Threading.Tasks;
using System.Threading;
using Studio.Common.Client;
using Studio.BFF.Model;

#nullable enable

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to cover LEGOSets features
    /// </summary>
    public interface ILEGOSetsAPI
    {
        /// <summary>
        /// Gets a list of sets in the collection
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="pageNumber"> (optional)</param>
        /// <param name="pageSize"> (optional, default to 50)</param>
        /// <param name="category"> (optional)</param>
        /// <param name="sortType"> (optional, default to 0)  0 - (OwnedQuantity), 1 - (Year), 2 - (Theme), 3 - (Date)</param>
        /// <param name="sortOrder"> (optional, default to 2)  0 - (Ascending), 1 - (Descending)</param>
        /// <param name="minCompletenessRatio"> (optional, default to 0)</param>
        /// <param name="textFilter">Search text (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="LEGOSetListResponseDTO"/>)</returns>
        UniTask<APIResponse<LEGOSetListResponseDTO>> GetCollectionLEGOSetsAsync(int? pageNumber = null, int? pageSize = null, string? category = null, LEGOSetSortTypeDTO? sortType = null, SortOrderDTO? sortOrder = null, float? minCompletenessRatio = null, string? textFilter = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a list of set categories with available sets in them
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="LEGOSetCategoryListResponseDTO"/>)</returns>
        UniTask<APIResponse<LEGOSetCategoryListResponseDTO>> GetLEGOSetCategoriesAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the set instructions based on set number
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="setNumber">Set Number to query</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="LEGOSetInstructionsResponseDTO"/>)</returns>
        UniTask<APIResponse<LEGOSetInstructionsResponseDTO>> GetLEGOSetInstructionsAsync(string setNumber, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a list of sets
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="pageNumber"> (optional)</param>
        /// <param name="pageSize"> (optional, default to 50)</param>
        /// <param name="category"> (optional)</param>
        /// <param name="sortType"> (optional, default to 0)  0 - (OwnedQuantity), 1 - (Year), 2 - (Theme), 3 - (Date)</param>
        /// <param name="sortOrder"> (optional, default to 2)  0 - (Ascending), 1 - (Descending)</param>
        /// <param name="minCompletenessRatio"> (optional, default to 0)</param>
        /// <param name="textFilter">Search text (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="LEGOSetListResponseDTO"/>)</returns>
        UniTask<APIResponse<LEGOSetListResponseDTO>> GetLEGOSetsAsync(int? pageNumber = null, int? pageSize = null, string? category = null, LEGOSetSortTypeDTO? sortType = null, SortOrderDTO? sortOrder = null, float? minCompletenessRatio = null, string? textFilter = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a list of popular sets
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="pageNumber"> (optional)</param>
        /// <param name="pageSize"> (optional, default to 50)</param>
        /// <param name="category"> (optional)</param>
        /// <param name="sortType"> (optional, default to 0)  0 - (OwnedQuantity), 1 - (Year), 2 - (Theme), 3 - (Date)</param>
        /// <param name="sortOrder"> (optional, default to 2)  0 - (Ascending), 1 - (Descending)</param>
        /// <param name="minCompletenessRatio"> (optional, default to 0)</param>
        /// <param name="textFilter">Search text (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="LEGOSetListResponseDTO"/>)</returns>
        UniTask<APIResponse<LEGOSetListResponseDTO>> GetPopularLEGOSetsAsync(int? pageNumber = null, int? pageSize = null, string? category = null, LEGOSetSortTypeDTO? sortType = null, SortOrderDTO? sortOrder = null, float? minCompletenessRatio = null, string? textFilter = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Similar to the Collection, this endpoint is used to return wanted sets data
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="pageNumber"> (optional)</param>
        /// <param name="pageSize"> (optional, default to 50)</param>
        /// <param name="category"> (optional)</param>
        /// <param name="sortType"> (optional, default to 0)  0 - (OwnedQuantity), 1 - (Year), 2 - (Theme), 3 - (Date)</param>
        /// <param name="sortOrder"> (optional, default to 2)  0 - (Ascending), 1 - (Descending)</param>
        /// <param name="minCompletenessRatio"> (optional, default to 0)</param>
        /// <param name="textFilter">Search text (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="LEGOSetListResponseDTO"/>)</returns>
        UniTask<APIResponse<LEGOSetListResponseDTO>> GetWantedLEGOSetsAsync(int? pageNumber = null, int? pageSize = null, string? category = null, LEGOSetSortTypeDTO? sortType = null, SortOrderDTO? sortOrder = null, float? minCompletenessRatio = null, string? textFilter = null, CancellationToken cancellationToken = default);
    }
}
