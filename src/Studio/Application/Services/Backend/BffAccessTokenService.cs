/*
 * Manages the backend session tokens: it gets an anonymous access token at startup, upgrades it to
 * a user session by logging in with an authorization code or a stored refresh token, and keeps the
 * current token alive by refreshing it in the background. Each successful login writes the access
 * token into the shared API configuration, stores the refresh token, fires a
 * LoginStateChangedSignal and restarts the refresh cycle. The refresh token is also written to
 * encrypted preferences when saving is enabled. Initialize must run first so the endpoint map is
 * ready and an anonymous token exists. Logout and refresh failures fall back to a fresh anonymous
 * token.
 */
using System;
using System.Threading;
using Studio.Application.Mapping;
using Cysharp.Threading.Tasks;
using Studio.Application.Signals;
using Studio.Application.Utility;
using Studio.BFF.API;
using Studio.BFF.API.Extension;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;
using UnityEngine;
using Zenject;

namespace Studio.Application.Services.Backend
{
    public class BffAccessTokenService : IBffAccessTokenService, IInitializable, IDisposable
    {
        /// <summary>
        /// Preference key for the persisted refresh token: Logout deletes it and Initialize reads
        /// it to restore a session.
        /// </summary>
        public const string SavedTokenKey = "Credentials/BFF/RefreshToken";
        
        private readonly IAuthorizationAPI _authorizationAPI;
        private readonly IStudioBFFAPIConfigurationWithToken _bffApiConfiguration;
        private readonly SignalBus _signalBus;
        private readonly IExternalEndPointsMapService _externalEndPointsMapService;
        private readonly IEncryptedPreferenceStorage _encryptedPreferenceStorage;

        /// <summary>
        /// Guards the check-and-set of _isLoggingIn so only one login call proceeds at a time; each
        /// login clears the flag again in its finally block.
        /// </summary>
        private readonly object _loginMutex = new();
        private bool _isLoggingIn;
        /// <summary>
        /// Latest refresh token from the backend; null when logged out, in which case the refresh
        /// cycle falls back to the current access token.
        /// </summary>
        private string _refreshToken;
        /// <summary>
        /// When true, each new refresh token is written to encrypted storage; set by SaveLoginToken
        /// or by Initialize when a saved token exists, and cleared by Logout.
        /// </summary>
        private bool _saveRefreshToken;
        private CancellationTokenSource _refreshTokenCancellationTokenSource;
        
        /// <summary>
        /// Set by the constructor and cleared by Dispose, so it refers to the most recently
        /// constructed instance that is still alive.
        /// </summary>
        public static BffAccessTokenService Instance { get; private set; }
        public User LoggedInUser { get; private set; }
        public bool IsLoggedIn => LoggedInUser != null;
        /// <summary>
        /// True only for an active user session whose refresh token will be persisted.
        /// </summary>
        public bool IsLoginSaved => IsLoggedIn && _saveRefreshToken && !string.IsNullOrEmpty(_refreshToken);
        
        public string AccessToken => _bffApiConfiguration.AccessToken;
        
        public BffAccessTokenService(
            IAuthorizationAPI authorizationAPI, 
            IStudioBFFAPIConfigurationWithToken bffApiConfiguration, 
            SignalBus signalBus, 
            IExternalEndPointsMapService externalEndPointsMapService,
            IEncryptedPreferenceStorage encryptedPreferenceStorage)
        {
            _authorizationAPI = authorizationAPI;
            _bffApiConfiguration = bffApiConfiguration;
            _signalBus = signalBus;
            _externalEndPointsMapService = externalEndPointsMapService;
            _encryptedPreferenceStorage = encryptedPreferenceStorage;
            Instance = this;
        }

        /// <summary>
        /// Exchanges a browser authorization code and state for a session; a call that arrives
        /// while another login is running gets AlreadyLoggingIn and changes no state.
        /// </summary>
        public async UniTask<LoginResult> LoginWithLEGOAuthorizationCodeAsync(string authorizationCode,
            string state, CancellationToken cancellationToken)
        {
            lock (_loginMutex)
            {
                if (_isLoggingIn)
                {
                    return new LoginResult(LoginStatus.AlreadyLoggingIn);
                }

                _isLoggingIn = true;
            }

            try
            {
                // Even this early return passes through finally, so the in-progress flag is
                // released.
                if (string.IsNullOrEmpty(authorizationCode) || string.IsNullOrEmpty(state))
                {
                    return new LoginResult(LoginStatus.InvalidParameter);
                }

                AuthorizationRequestDTO requestBody = new AuthorizationRequestDTO()
                {
                    Code = authorizationCode,
                    State = state
                };

                var response = await _authorizationAPI.PostCreateLoggedInTokenAsync(requestBody, cancellationToken);

                response.EnsureSuccessStatusCode();
                
                // Underage and unlinked accounts return before any token or user is stored, so the
                // anonymous session stays in place.
                if (response.Data.IsUnderage)
                {
                    return new LoginResult(LoginStatus.Underage);
                }
                
                if (!response.Data.HasPriviNexProfile)
                {
                    // The refresh token goes back in the result so the caller can carry on with
                    // the unlinked account outside this service.
                    return new LoginResult(LoginStatus.AccountNotLinked, null, response.Data.RefreshToken);
                }

                _bffApiConfiguration.SetAccessToken(response.Data.Token);
                _refreshToken = response.Data.RefreshToken;

                // The token is persisted only if saving was already enabled; otherwise it lives in
                // memory for this run.
                if (_saveRefreshToken)
                {
                    SaveLoginToken();
                }

                var user = response.Data.User.MapToDataModel();
                LoggedInUser = user;
                // The user is assigned before the signal fires because the signal carries
                // LoggedInUser.
                NotifyLoginStateChanged();
                RestartRefreshTokenCycle(response.Data.ExpirationTime);

                return new LoginResult
                {
                    User = LoggedInUser,
                    Status = LoginStatus.Success
                };
            }
            catch (Studio.Common.Client.APIException e)
            {
                Debug.LogException(e);
                return new LoginResult(LoginStatus.UnknownError);
            }
            finally
            {
                _isLoggingIn = false;
            }
        }

        /// <summary>
        /// Restores a session from a refresh token with the same flow as the code login, minus the
        /// underage check; Initialize uses it with the stored token.
        /// </summary>
        public async UniTask<LoginResult> LoginWithRefreshTokenAsync(string refreshToken, CancellationToken
            cancellationToken)
        {
            lock (_loginMutex)
            {
                if (_isLoggingIn)
                {
                    return new LoginResult(LoginStatus.AlreadyLoggingIn);
                }

                _isLoggingIn = true;
            }
            
            try
            {
                if (string.IsNullOrEmpty(refreshToken))
                {
                    return new LoginResult(LoginStatus.InvalidParameter);
                }

                var response = await _authorizationAPI.PostRefreshTokenAsync(new RefreshTokenRequestDTO
                {
                    Token = refreshToken
                }, cancellationToken); 
                response.EnsureSuccessStatusCode();

                if (!response.Data.HasPriviNexProfile)
                {
                    // Unlike the code login, no refresh token is returned here.
                    return new LoginResult(LoginStatus.AccountNotLinked);
                }
                
                _bffApiConfiguration.SetAccessToken(response.Data.Token);
                _refreshToken = response.Data.RefreshToken;
                
                if (_saveRefreshToken)
                {
                    SaveLoginToken();
                }
                
                var user = response.Data.User.MapToDataModel();
                LoggedInUser = user;
                NotifyLoginStateChanged();
                RestartRefreshTokenCycle(response.Data.ExpirationTime);

                return new LoginResult
                {
                    User = LoggedInUser,
                    Status = LoginStatus.Success
                };
            }
            catch (Studio.Common.Client.APIException e)
            {
                Debug.LogException(e);
                return new LoginResult(LoginStatus.UnknownError);
            }
            finally
            {
                _isLoggingIn = false;
            }
        }

        /// <summary>
        /// Starts the anonymous token request without awaiting it and at once registers its pending
        /// completion source with the API configuration; LoginWithNewAnonymousTokenAsync later
        /// completes it with the token, an error or a cancellation.
        /// </summary>
        private void CreateNewAnonymousToken()
        {
            UniTaskCompletionSource<string> taskCompletionSource = new();
            LoginWithNewAnonymousTokenAsync(taskCompletionSource).Forget();
            _bffApiConfiguration.SetAccessTokenCompletionSource(taskCompletionSource);
        }
        
        private async UniTask LoginWithNewAnonymousTokenAsync(UniTaskCompletionSource<string> completionSource)
        {
            try
            {
                var response = await _authorizationAPI.PostCreateAnonymousTokenAsync();
                response.EnsureSuccessStatusCode();

                // An empty token is treated as a failure, so the configuration never receives it.
                if (string.IsNullOrEmpty(response.Data.Token))
                {
                    completionSource.TrySetException(new Exception("Failed to create anonymous token."));
                    return;
                }

                completionSource.TrySetResult(response.Data.Token);
                // Anonymous tokens are refreshed on the same schedule as user tokens.
                RestartRefreshTokenCycle(response.Data.ExpirationTime);
            }
            catch (OperationCanceledException)
            {
                completionSource.TrySetCanceled();
            }
            catch (Exception e)
            {
                completionSource.TrySetException(e);
            }
        }

        /// <summary>
        /// Does nothing when no cycle exists; clearing the field stops the same source from being
        /// disposed twice.
        /// </summary>
        private void StopRefreshTokenCycle()
        {
            _refreshTokenCancellationTokenSource?.Cancel();
            _refreshTokenCancellationTokenSource?.Dispose();
            _refreshTokenCancellationTokenSource = null;   
        }

        /// <summary>
        /// Example: with expiration 60 minutes away, the remaining 3,600,000 ms become a 3,240,000
        /// ms delay, so the refresh fires after 54 minutes.
        /// </summary>
        private void RestartRefreshTokenCycle(DateTime expirationTime)
        {
            StopRefreshTokenCycle();

            _refreshTokenCancellationTokenSource = new CancellationTokenSource();
            
            // next refresh time is such that the expiration time does not expire, so 90% of the time left
            int msDelay = (int)((expirationTime - DateTime.UtcNow).TotalMilliseconds * 0.9);
            RefreshTokenCycle(msDelay, _refreshTokenCancellationTokenSource.Token).Forget();
        }

        /// <summary>
        /// Loops until cancelled: it waits, refreshes, stores the new tokens and computes the next
        /// wait from the new expiration time with the same 90% rule.
        /// </summary>
        private async UniTask RefreshTokenCycle(int msDelay, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // A realtime delay counts wall-clock time, unaffected by Unity's time scale.
                await UniTask.Delay(msDelay, DelayType.Realtime, cancellationToken: cancellationToken);

                try
                {
                    // Without a refresh token, as in an anonymous session, the access token itself
                    // is sent to be refreshed.
                    string refreshToken = _refreshToken ?? _bffApiConfiguration.AccessToken;
                    
                    var response = await _authorizationAPI.PostRefreshTokenAsync(new RefreshTokenRequestDTO
                    {
                        Token = refreshToken
                    }, cancellationToken);

                    response.EnsureSuccessStatusCode();

                    _bffApiConfiguration.SetAccessToken(response.Data.Token);
                    _refreshToken = response.Data.RefreshToken;
                    
                    if (_saveRefreshToken && !string.IsNullOrEmpty(_refreshToken))
                    {
                        SaveLoginToken();
                    }
                    
                    msDelay = (int)((response.Data.ExpirationTime - DateTime.UtcNow).TotalMilliseconds * 0.9);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation means a newer cycle or Dispose has taken over, so the loop ends
                    // with no fallback.
                    throw;
                }
                catch (Exception)
                {
                    // Any refresh failure ends the session: a user session is logged out, which
                    // also requests an anonymous token, and an anonymous one is replaced directly.
                    // The rethrow then ends this loop, whose task was started with Forget.
                    if (IsLoggedIn)
                    {
                        Logout().Forget();
                    }
                    else
                    {
                        CreateNewAnonymousToken();
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns at once when nobody is logged in or a login is in flight; otherwise it clears
        /// the in-memory and stored credentials, stops refreshing, requests an anonymous token and
        /// notifies listeners with a null user.
        /// </summary>
        public UniTask Logout()
        {
            if (!IsLoggedIn || _isLoggingIn)
            {
                return UniTask.CompletedTask;
            }
            
            _refreshToken = null;
            _saveRefreshToken = false;
            _encryptedPreferenceStorage.DeleteKey(SavedTokenKey);
            LoggedInUser = null;
            StopRefreshTokenCycle();
            CreateNewAnonymousToken();
            NotifyLoginStateChanged();
            
            return UniTask.CompletedTask;
        }
        
        /// <summary>
        /// Persists the current refresh token and turns saving on, so every later refresh
        /// overwrites the stored value.
        /// </summary>
        public void SaveLoginToken()
        {
            _encryptedPreferenceStorage.Set(SavedTokenKey, _refreshToken);
            _saveRefreshToken = true;
        }

        private void NotifyLoginStateChanged()
        {
            _signalBus.Fire(new LoginStateChangedSignal()
            {
                LoggedInUser = LoggedInUser
            });
        }
        
        /// <summary>
        /// Order matters: the endpoint map is ensured before any request, and an anonymous token is
        /// requested before the saved refresh token is tried, so requests have a token even if the
        /// restore fails.
        /// </summary>
        public void Initialize()
        {
            _externalEndPointsMapService.EnsureInitialized();
            CreateNewAnonymousToken();
            _refreshToken = _encryptedPreferenceStorage.Get<string>(SavedTokenKey);

            if (string.IsNullOrEmpty(_refreshToken))
            {
                return;
            }

            _saveRefreshToken = true;
            // Runs in the background; a successful restore replaces the anonymous token's refresh
            // cycle.
            LoginWithRefreshTokenAsync(_refreshToken, CancellationToken.None).Forget();
        }
        
        /// <summary>
        /// Cancels the refresh loop so no further refresh requests start after disposal.
        /// </summary>
        public void Dispose()
        {
            Instance = null;
            StopRefreshTokenCycle();
        }
    }
}
