using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using Studio.Common.Client;
using Studio.BFF.Model;

#nullable enable

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to cover WantedList features
    /// </summary>
    public interface IWantedListAPI
    {
        /// <summary>
        /// Endpoint to upload a Wanted List
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="uploadWantedListRequestDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="UploadWantedListResponseDTO"/>)</returns>
        UniTask<APIResponse<UploadWantedListResponseDTO>> PostWantedListUploadAsync(UploadWantedListRequestDTO? uploadWantedListRequestDTO = null, CancellationToken cancellationToken = default);
    }
}
