using Cysharp.Threading.Tasks;
using System.Threading;
using Studio.Common.Client;
using Studio.BFF.Model;

#nullable enable

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to cover Content features
    /// </summary>
    public interface IContentAPI
    {
        /// <summary>
        /// Endpoint that returns critical notifications sent to the users (they cannot close them)
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="appType">App type (EarlyAccess or Production)</param>
        /// <param name="appVersion">App specific version (e.g. 1.0.2)</param>
        /// <param name="osType"></param>
        /// <param name="osVersion"></param>
        /// <param name="locale">IETF BCP 47 language tag string</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="NotificationsResponseDTO"/>)</returns>
        UniTask<APIResponse<NotificationsResponseDTO>> GetCriticalNotificationsAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType, string osVersion, string locale, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns all public external links for the specified locale (all platforms included)
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="locale">IETF BCP 47 language tag string</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="ExternalLinksResponseDTO"/>)</returns>
        UniTask<APIResponse<ExternalLinksResponseDTO>> GetExternalLinksAsync(string locale, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns featured items that should be visible for the particular app and account
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="appType">App type (EarlyAccess or Production)</param>
        /// <param name="appVersion">App specific version (e.g. 1.0.2)</param>
        /// <param name="osType"></param>
        /// <param name="osVersion"></param>
        /// <param name="locale">IETF BCP 47 language tag string</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="FeaturedItemsResponseDTO"/>)</returns>
        UniTask<APIResponse<FeaturedItemsResponseDTO>> GetFeaturedItemsAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType, string osVersion, string locale, CancellationToken cancellationToken = default);

        /// <summary>
        /// Endpoint that returns informational notifications sent to the users (they can close them)
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="appType">App type (EarlyAccess or Production)</param>
        /// <param name="appVersion">App specific version (e.g. 1.0.2)</param>
        /// <param name="osType"></param>
        /// <param name="osVersion"></param>
        /// <param name="locale">IETF BCP 47 language tag string</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="FeedbackNotificationsResponseDTO"/>)</returns>
        UniTask<APIResponse<FeedbackNotificationsResponseDTO>> GetFeedbackNotificationsAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType, string osVersion, string locale, CancellationToken cancellationToken = default);
    }
}
