using Cysharp.Threading.Tasks;
using System.Threading;
using Studio.Common.Client;
using Studio.BFF.Model;

#nullable enable

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to cover AppData features
    /// </summary>
    public interface IAppDataAPI
    {
        /// <summary>
        /// Gets static app data based on the key
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="key">Static app data key</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="StaticAppDataResponseDTO"/>)</returns>
        UniTask<APIResponse<StaticAppDataResponseDTO>> GetStaticAppDataAsync(StaticAppDataKeyDTO key, CancellationToken cancellationToken = default);
    }
}
