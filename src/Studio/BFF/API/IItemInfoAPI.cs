using Cysharp.Threading.Tasks;
using System;
using System.Threading;
using Studio.Common.Client;
using Studio.BFF.Model;

#nullable enable

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to cover ItemInfo features
    /// </summary>
    public interface IItemInfoAPI
    {
        /// <summary>
        /// Returns inventory of a particular item number and item type The request is handled from the cache (DB) and if it&#39;s not there, it is fetched from the XML API DOES NOT prefill the private inventory cache by the breaks by default
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="itemType">Item Type</param>
        /// <param name="itemNumber">Item Number</param>
        /// <param name="breakMinifigures"> (optional, default to false)</param>
        /// <param name="breakParts"> (optional, default to false)</param>
        /// <param name="breakSubsets"> (optional, default to false)</param>
        /// <param name="includeVariants"> (optional, default to false)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="InventoriesResponseDTO"/>)</returns>
        UniTask<APIResponse<InventoriesResponseDTO>> GetInventoryAsync(ItemTypeDTO itemType, string itemNumber, bool? breakMinifigures = null, bool? breakParts = null, bool? breakSubsets = null, bool? includeVariants = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns meta info of a particular batch of items using item ID (itemType, itemNo, colorID) The request is handled from the cache (DB) and if it&#39;s not there, it is fetched from the catalog
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="itemIDsBatchQueryDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="MetaInfoBatchResponseDTO"/>)</returns>
        UniTask<APIResponse<MetaInfoBatchResponseDTO>> PostBatchMetaInfoQueryAsync(ItemIDsBatchQueryDTO itemIDsBatchQueryDTO, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns part color code mappings configuration flags
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="partColorCodeMappingBatchRequestDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="PartColorCodeMappingBatchResponseDTO"/>)</returns>
        UniTask<APIResponse<PartColorCodeMappingBatchResponseDTO>> PostBatchPartColorCodeMappingsQueryAsync(PartColorCodeMappingBatchRequestDTO partColorCodeMappingBatchRequestDTO, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns similar items of a particular batch of items using item ID (itemType, itemNo, colorID) The request is handled from the cache (DB) and if it&#39;s not there, it is fetched from the catalog
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="itemIDsBatchQueryDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="SimilarItemsBatchResponseDTO"/>)</returns>
        UniTask<APIResponse<SimilarItemsBatchResponseDTO>> PostBatchSimilarItemsQueryAsync(ItemIDsBatchQueryDTO itemIDsBatchQueryDTO, CancellationToken cancellationToken = default);
    }
}
