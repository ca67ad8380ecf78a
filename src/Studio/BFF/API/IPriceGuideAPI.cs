using Cysharp.Threading.Tasks;
using System.Threading;
using Studio.Common.Client;
using Studio.BFF.Model;

#nullable enable

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to cover PriceGuide features
    /// </summary>
    public interface IPriceGuideAPI
    {
        /// <summary>
        /// Returns Price Guide estimations of a particular batch of items using item ID (itemType, itemNo, colorID). Colors count is maximum of 100.
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="priceGuideBatchQueryDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="PriceGuideBatchResponseDTO"/>)</returns>
        UniTask<APIResponse<PriceGuideBatchResponseDTO>> PostBatchPriceGuideQueryAsync(PriceGuideBatchQueryDTO priceGuideBatchQueryDTO, CancellationToken cancellationToken = default);
    }
}
