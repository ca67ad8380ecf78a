using Cysharp.Threading.Tasks;
using System.Threading;
using Studio.Common.Client;
using Studio.BFF.Model;

#nullable enable

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to cover Analytics features
    /// </summary>
    public interface IAnalyticsAPI
    {
        /// <summary>
        /// Gets Analytics configuration from Azure Application Insights, depending on the app type
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="appType">App type (EarlyAccess or Production)</param>
        /// <param name="appVersion">App specific version (e.g. 1.0.2)</param>
        /// <param name="osType"></param>
        /// <param name="osVersion"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="AnalyticsConfigurationResponseDTO"/>)</returns>
        UniTask<APIResponse<AnalyticsConfigurationResponseDTO>> GetAnalyticsConfigurationAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType, string osVersion, CancellationToken cancellationToken = default);
    }
}
