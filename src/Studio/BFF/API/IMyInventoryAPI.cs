using Cysharp.Threading.Tasks;
using System.Threading;
using Studio.Common.Client;
using Studio.BFF.Model;

#nullable enable

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to cover MyInventory features
    /// </summary>
    public interface IMyInventoryAPI
    {
        /// <summary>
        /// Gets the current account&#39;s parts private inventory A request is handled from the cache (DB) and if it&#39;s not there, return an empty inventory (make sure that breaks on cache are prefilled, if not use /item-info/v1/Inventory with breaks enabled first)
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="MyPartsResponseDTO"/>)</returns>
        UniTask<APIResponse<MyPartsResponseDTO>> GetMyPartsAsync(CancellationToken cancellationToken = default);
    }
}
