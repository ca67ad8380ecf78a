/*
 * Runs the browser sign-in flow over a loopback HTTP listener. At construction it fetches the
 * login configuration (redirect pages and supported ports) in the background, retrying after 5
 * seconds on failure. For each port it prepares an HttpListener and prefetches an authorization
 * URI. LoginAsync waits for that setup, starts the first port it can open, hands the URI to the
 * caller, waits for the browser to return a code and state, exchanges them through
 * IBffAccessTokenService and redirects the browser to a page matching the result. Each prefetched
 * URI is replaced when it is used or fails.
 */
using System;
using System.Threading;
using Studio.Application.Utility;
using Cysharp.Threading.Tasks;
using Studio.Application.Exceptions;
using Studio.BFF.API;
using Studio.BFF.Model;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Net;
using System.IO;
using System.Linq;
using Studio.Common.Client;

namespace Studio.Application.Services.Backend
{
    public class BffLoginService : IBffLoginService, IDisposable
    {
        private readonly IAuthorizationAPI _authorizationAPI;
        private readonly IBffAccessTokenService _bffAccessTokenService;

        /// <summary>
        /// Represents the current initialization attempt; each retry replaces it, so LoginAsync
        /// reads it under the lock to await the newest attempt.
        /// </summary>
        private UniTaskCompletionSource _initializationCompletionSource;
        /// <summary>
        /// Cancelled by Dispose, which stops initialization, every prefetch and any pending delay.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Cancels only the wait before a retry; null when no retry delay is pending.
        /// </summary>
        private CancellationTokenSource _initializationDelayCancellationTokenSource;
        
        private string _loginSuccessRedirect;
        private string _loginFailureRedirect;
        private string _loginUnderageRedirect;
        private string _loginAccountNotLinkedRedirect;
        private string _loginCancelRedirect;
        
        private const string k_IpAddress = "127.0.0.1";
        
        /// <summary>
        /// Per port, the pending or finished request for the authorization URI tied to that port's
        /// redirect address; access is guarded by locking the dictionary itself.
        /// </summary>
        private readonly Dictionary<int, UniTaskCompletionSource<string>> _prefetchUrlTasks = new();
        /// <summary>
        /// One listener per supported port, created during initialization and started only when a
        /// login picks that port.
        /// </summary>
        private readonly Dictionary<int, HttpListener> _listeners = new();
        
        private readonly object _initializationCompletionSourceLock = new();

        public BffLoginService(IAuthorizationAPI authorizationAPI, IBffAccessTokenService bffAccessTokenService)
        {
            _authorizationAPI = authorizationAPI;
            _bffAccessTokenService = bffAccessTokenService;
            
            _cancellationTokenSource = new CancellationTokenSource();
            StartOrRestartInitialization(0);
        }

        /// <summary>
        /// Cancels any pending retry wait and swaps in a new completion source, then runs a new
        /// attempt whose success, failure or cancellation is copied into that source.
        /// </summary>
        private void StartOrRestartInitialization(float delay)
        {
            lock (_initializationCompletionSourceLock)
            {
                _initializationDelayCancellationTokenSource?.Cancel();
                _initializationDelayCancellationTokenSource?.Dispose();
                _initializationDelayCancellationTokenSource = delay > 0 ? new CancellationTokenSource() : null;
                
                var completionSource = _initializationCompletionSource = new UniTaskCompletionSource();
                InitializeAsync(delay, _cancellationTokenSource.Token, _initializationDelayCancellationTokenSource?.Token ?? CancellationToken.None).AttachToCompletionSource(completionSource);
            }
        }
        
        /// <summary>
        /// When the configuration request fails, the next attempt is scheduled before throwing, so
        /// a later LoginAsync awaits that retry and not the failed one.
        /// </summary>
        private async UniTask InitializeAsync(float delay, CancellationToken cancellationToken, CancellationToken delayCancellationToken)
        {
            // wait for the delay to pass, but if it gets cancelled by cancellationToken, throw the exception
            if (delay > 0)
            {
                using var linkedCts =
                    CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, delayCancellationToken);
                try
                {
                    await UniTask.Delay(TimeSpan.FromSeconds(delay), cancellationToken: linkedCts.Token);
                }
                catch (OperationCanceledException)
                {
                    // if the delayCancellationToken was cancelled by something other than cancellationToken,
                    // then we should ignore the exception (so the waiting would be cancelled, but everything else would continue)
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw;
                    }
                }
            }

            APIResponse<LoginConfigurationResponseDTO> response;
            try
            {
                response = await _authorizationAPI.GetLoginConfigurationAsync(cancellationToken);
                response.EnsureSuccessStatusCode();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                // Retries after 5 seconds; LoginAsync cancels that wait to retry at once.
                StartOrRestartInitialization(5);
                throw new InitializationFailureException(e);
            }

            _loginSuccessRedirect = response.Data.LoginSuccessRedirect;
            _loginFailureRedirect = response.Data.LoginFailureRedirect;
            _loginUnderageRedirect = response.Data.LoginUnderageRedirect;
            _loginCancelRedirect = response.Data.LoginCancelRedirect;
            _loginAccountNotLinkedRedirect = response.Data.LoginAccountNotLinkedRedirect;
            
            lock (_prefetchUrlTasks)
            {
                foreach (int port in response.Data.SupportedRedirectPorts)
                {
                    // Each port gets a listener whose prefix is its redirect URI plus the trailing
                    // slash that HttpListener prefixes require, and a prefetch of its
                    // authorization URI.
                    _listeners[port] = new HttpListener();
                    _listeners[port].Prefixes.Add(GetRedirectUri(port) + "/");
                    _prefetchUrlTasks[port] = StartPrefetchUrlTask(port, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Aborting the listeners ends any pending GetContextAsync, and cancelling the token stops
        /// initialization and prefetch work.
        /// </summary>
        public void Dispose()
        {
            foreach (var listener in _listeners)
            {
                listener.Value.Abort();
            }
            _listeners.Clear();
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }
        
        /// <summary>
        /// Returns the completion source at once while PrefetchUrl fills it in the background.
        /// </summary>
        private UniTaskCompletionSource<string> StartPrefetchUrlTask(int port, CancellationToken cancellationToken)
        {
            UniTaskCompletionSource<string> tcs = new UniTaskCompletionSource<string>();
            PrefetchUrl(port, tcs, cancellationToken).Forget();
            return tcs;
        }

        /// <summary>
        /// Asks the backend for the authorization URI bound to this port's redirect address and
        /// completes tcs with it, a cancellation or the error.
        /// </summary>
        private async UniTaskVoid PrefetchUrl(int port, UniTaskCompletionSource<string> tcs, CancellationToken cancellationToken)
        {
            try
            {
                var response = await _authorizationAPI.GetAuthorizationUriAsync(GetRedirectUri(port), cancellationToken);

                response.EnsureSuccessStatusCode();
                
                tcs.TrySetResult(response.Data.AuthorizationUri);
            }
            catch (OperationCanceledException)
            {
                tcs.TrySetCanceled();
            }
            catch (Exception e)
            {
                tcs.TrySetException(e);
                
                // yield to make sure UniTaskStatus is updated before starting a new task
                await UniTask.Yield(cancellationToken);
                
                lock (_prefetchUrlTasks)
                {
                    if (_prefetchUrlTasks.TryGetValue(port, out var task) && task == tcs)
                    {
                        _prefetchUrlTasks[port] = StartPrefetchUrlTask(port, cancellationToken);
                    }
                }
            }
        }

        public static string GetRedirectUri(int port)
        {
            return $"http://{k_IpAddress}:{port}";
        }

        /// <summary>
        /// The timeout covers only the browser round trip and the token exchange, not
        /// initialization or getting the URI; authorizationUriAction receives the URI the browser
        /// should open.
        /// </summary>
        public async UniTask<LoginResult> LoginAsync(Action<string> authorizationUriAction, TimeSpan timeout,
            CancellationToken cancellationToken)
        {
            HttpListener server;
            string authorizationUri;

            try
            {
                UniTask initializationTask;
                lock (_initializationCompletionSourceLock)
                {
                    // Cancelling a pending retry wait makes a failed initialization retry
                    // immediately instead of after 5 seconds.
                    _initializationDelayCancellationTokenSource?.Cancel();
                    _initializationDelayCancellationTokenSource?.Dispose();
                    _initializationDelayCancellationTokenSource = null;
                    
                    initializationTask = _initializationCompletionSource.Task;
                }

                await initializationTask;
                
                (server, authorizationUri) = await OpenListenerAndGetAuthorizationUriAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (InitializationFailureException)
            {
                return new LoginResult(LoginStatus.UnknownError);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
                return new LoginResult(LoginStatus.UnknownError);
            }

            using var timeoutCts = new CancellationTokenSource(timeout);
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);
            var linkedToken = linkedCts.Token;
            
            HttpListenerContext context = null;

            try
            {
                authorizationUriAction(authorizationUri);
                
                context = await WaitForBrowserRequestAsync(server, linkedToken);
                
                // A null result means the user denied access in the browser.
                NameValueCollection queryString = await HandleWebBrowserRequestAsync(context, linkedToken);
                
                if (queryString == null)
                {
                    SendBrowserResponse(context, _loginCancelRedirect);
                    return new LoginResult(LoginStatus.CancelledByUser);
                }
                
                string code = queryString["code"];
                string state = queryString["state"];
                
                // If the code or state key is absent, its value is null, the token service answers
                // InvalidParameter, and the browser gets the failure redirect.
                var loginResult = await _bffAccessTokenService.LoginWithLEGOAuthorizationCodeAsync(code, state, linkedToken);

                if (loginResult.Status == LoginStatus.Success)
                {
                    SendBrowserResponse(context, _loginSuccessRedirect);
                }
                else if (loginResult.Status == LoginStatus.Underage)
                {
                    SendBrowserResponse(context, _loginUnderageRedirect);
                }
                else if (loginResult.Status == LoginStatus.AccountNotLinked)
                {
                    SendBrowserResponse(context, _loginAccountNotLinkedRedirect);
                }
                else
                {
                    SendBrowserResponse(context, _loginFailureRedirect);
                }
                
                return loginResult;
            }
            catch (OperationCanceledException)
            {
                // On timeout the browser gets a 504 and the result is Timeout; on caller
                // cancellation the browser is redirected to the failure page and the exception is
                // rethrown.
                if (timeoutCts.IsCancellationRequested)
                {
                    if (context != null)
                    {
                        context.Response.StatusCode = (int)HttpStatusCode.GatewayTimeout;
                        context.Response.Close();
                    }
                    return new LoginResult(LoginStatus.Timeout);
                }
                else
                {
                    if (context != null)
                    {
                        SendBrowserResponse(context, _loginFailureRedirect);
                    }
                    throw;
                }
            }
            catch (AggregateException ae) when (ae.InnerException is ObjectDisposedException)
            {
                throw new OperationCanceledException();
            }
            catch (Exception e)
            {
                if (context != null)
                {
                    SendBrowserResponse(context, _loginFailureRedirect);
                }
                UnityEngine.Debug.LogException(e);
                return new LoginResult(LoginStatus.UnknownError);
            }
            finally
            {
                // Stops the chosen listener so its port can be picked again by a later login;
                // server is set here because every failure before this try returns or throws.
                if (server.IsListening)
                {
                    server.Stop();
                }
            }
        }

        /// <summary>
        /// Ports whose prefetch has already succeeded are tried first, since OrderByDescending puts
        /// true before false. Start throws when a port is taken, and the empty catch moves on to
        /// the next port.
        /// </summary>
        private async UniTask<(HttpListener, string)> OpenListenerAndGetAuthorizationUriAsync(CancellationToken cancellationToken)
        {
            HttpListener listener = null;
            UniTask<string> task = default;
            
            lock (_prefetchUrlTasks)
            {
                foreach (var kv in _prefetchUrlTasks.OrderByDescending(t => t.Value.Task.Status == UniTaskStatus.Succeeded))
                {
                    int port = kv.Key;
                    HttpListener portListener = _listeners[port];
                    
                    try
                    {
                        portListener.Start();
                        listener = portListener;
                        task = kv.Value.Task;
                        // The used prefetch is replaced right away so the next login on this port
                        // gets a fresh URI.
                        _prefetchUrlTasks[port] = StartPrefetchUrlTask(port, cancellationToken);
                        break;
                    }
                    catch { }
                }
                
                if (listener == null)
                {
                    throw new Exception("All supported ports are in use.");
                }
            }
            
            // Awaited outside the lock; a faulted prefetch makes this throw, and LoginAsync turns
            // that into UnknownError, while a cancelled one is rethrown there.
            string authorizationUri = await task;
            
            return (listener, authorizationUri);
        }
        
        /// <summary>
        /// Only a request for the root path ends the wait; requests for any other path get a 404
        /// and the listener keeps waiting.
        /// </summary>
        private async UniTask<HttpListenerContext> WaitForBrowserRequestAsync(HttpListener server, CancellationToken cancellationToken)
        {
            while (true)
            {
                var context = await server.GetContextAsync().AsUniTask(true).AttachExternalCancellation(cancellationToken);
            
                if (context.Request.Url.AbsolutePath == "/")
                {
                    return context;
                }
                
                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                context.Response.Close();
            }
        }
        
        /// <summary>
        /// A request body is parsed as URL-encoded data. With no body, an access_denied error in
        /// the query or in the referrer's query means the user cancelled. Anything else throws, and
        /// LoginAsync answers it with the failure redirect.
        /// </summary>
        private async UniTask<NameValueCollection> HandleWebBrowserRequestAsync(HttpListenerContext context, CancellationToken cancellationToken)
        {
            
            if (context.Request.HasEntityBody)
            {
                string responseString;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                {
                    responseString = await reader.ReadToEndAsync();
                }
                
                cancellationToken.ThrowIfCancellationRequested();
                
                return HttpUtility.ParseQueryString(responseString);
            }
            else if (context.Request.QueryString["error"] != null && context.Request.QueryString["error"] == "access_denied" || context.Request.UrlReferrer.Query.Contains("error=access_denied"))
            {
                return null;
            }
            else 
            {
                throw new Exception("Authentication error: No data received.");
            }
        }
        
        /// <summary>
        /// Sends a 302 to the redirect page with an HTML meta-refresh fallback; the cache headers
        /// keep the browser from reusing the response.
        /// </summary>
        private void SendBrowserResponse(HttpListenerContext context, string redirect)
        {
            context.Response.AddHeader("Cache-Control", "no-cache, no-store, must-revalidate");
            context.Response.AddHeader("Pragma", "no-cache");
            context.Response.AddHeader("Expires", "0");
            context.Response.StatusCode = (int) HttpStatusCode.Redirect;
            context.Response.AddHeader("Location", redirect);
            
            string responseString =
                $"<html><head><meta http-equiv='refresh' content='0;url={redirect}'></head><body>Redirecting to <a href='{redirect}'>{redirect}</a>...</body></html>";
            byte[] buffer = Encoding.UTF8.GetBytes(responseString);
            context.Response.ContentLength64 = buffer.Length;
            context.Response.ContentType = "text/html";
            context.Response.OutputStream.Write(buffer, 0, buffer.Length);
            context.Response.Close();
        }
    }
}
