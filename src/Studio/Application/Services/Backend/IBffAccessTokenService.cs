using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;
using UnityEngine;

namespace Studio.Application.Services.Backend
{
    /// <summary>
    /// Holds the signed-in user's back-end access token: logs in with an authorization code or a saved refresh token, saves the login and logs out.
    /// </summary>
    public interface IBffAccessTokenService
    {
        User LoggedInUser { get; }
        bool IsLoggedIn { get; }
        bool IsLoginSaved { get; }
        string AccessToken { get; }
        UniTask<LoginResult> LoginWithLEGOAuthorizationCodeAsync(string authorizationCode, string state, CancellationToken cancellationToken);
        UniTask<LoginResult> LoginWithRefreshTokenAsync(string refreshToken, CancellationToken cancellationToken);
        UniTask Logout();
        void SaveLoginToken();
    }
}
