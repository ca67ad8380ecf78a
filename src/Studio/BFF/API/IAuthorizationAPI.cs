using Cysharp.Threading.Tasks;
using System.Threading;
using Studio.Common.Client;
using Studio.BFF.Model;

#nullable enable

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to cover Authorization features
    /// </summary>
    public interface IAuthorizationAPI
    {
        /// <summary>
        /// Gets backend authorization URI
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="redirectUri">Callback URI for authorization</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="AuthorizationUriResponseDTO"/>)</returns>
        UniTask<APIResponse<AuthorizationUriResponseDTO>> GetAuthorizationUriAsync(string redirectUri, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns authorization configuration which will be used to show the login page (with the configuration and message)
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="LoginConfigurationResponseDTO"/>)</returns>
        UniTask<APIResponse<LoginConfigurationResponseDTO>> GetLoginConfigurationAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates anonymous access token for guest users
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="AuthTokenResponseDTO"/>)</returns>
        UniTask<APIResponse<AuthTokenResponseDTO>> PostCreateAnonymousTokenAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates an access token for a logged in user
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="authorizationRequestDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="AuthTokenResponseDTO"/>)</returns>
        UniTask<APIResponse<AuthTokenResponseDTO>> PostCreateLoggedInTokenAsync(AuthorizationRequestDTO authorizationRequestDTO, CancellationToken cancellationToken = default);

        /// <summary>
        /// Refreshes access token
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="refreshTokenRequestDTO"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="AuthTokenResponseDTO"/>)</returns>
        UniTask<APIResponse<AuthTokenResponseDTO>> PostRefreshTokenAsync(RefreshTokenRequestDTO? refreshTokenRequestDTO = null, CancellationToken cancellationToken = default);
    }
}
