using Cysharp.Threading.Tasks;
using System.Threading;
using Studio.Common.Client;
using Studio.BFF.Model;

#nullable enable

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to cover ClientInfo features
    /// </summary>
    public interface IClientInfoAPI
    {
        /// <summary>
        /// Gets client public IP Address
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="ClientPublicIPAddressResponseDTO"/>)</returns>
        UniTask<APIResponse<ClientPublicIPAddressResponseDTO>> GetClientIPAddressAsync(CancellationToken cancellationToken = default);
    }
}
