using Cysharp.Threading.Tasks;
using System.Threading;
using Studio.Common.Client;
using Studio.BFF.Model;

#nullable enable

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to cover Status features
    /// </summary>
    public interface IStatusAPI
    {
        /// <summary>
        /// Gets the status of the API
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="APIStatusResponseDTO"/>)</returns>
        UniTask<APIResponse<APIStatusResponseDTO>> GetAPIStatusAsync(CancellationToken cancellationToken = default);
    }
}
