/*
 * Wraps one HttpClient whose pipeline is a TimeoutHandler over an HttpClientHandler that
 * decompresses gzip and deflate and keeps no cookies. SendRequestAsync first rewrites the request
 * host through the HostResolver map and then sends. HttpClient's own timeout is disabled, so only
 * TimeoutHandler enforces the per-request or default limit. WaitUntilNextFreeSpotAsync and
 * CallCompleted form a gate that callers manage on concurrent calls, and each wait must be paired
 * with exactly one CallCompleted. Two shared instances are created on first access.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Cysharp.Threading.Tasks;
using Debug = UnityEngine.Debug;

namespace Studio.NorveVik
{
    public class RequestClient
    {
        private readonly HttpClientHandler _clientHandler;
        private readonly HttpClient _httpClient;
        private readonly HostResolver _hostResolver;
        private readonly TimeoutHandler _timeoutHandler;
        /// <summary>
        /// An auto-reset event releases one waiter for each Set call.
        /// </summary>
        private readonly UniTaskAsyncAutoResetEvent _callLimitEvent;
        private int _runningCalls;
        
        private const int k_ConcurrentCallLimit = 4;
        private static RequestClient s_DefaultClient;
        private static RequestClient s_AlternateClient;

        private RequestClient()
        {
            _runningCalls = 0;
            _callLimitEvent = new UniTaskAsyncAutoResetEvent();
            _clientHandler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                UseCookies = false
            };
            _timeoutHandler = new TimeoutHandler(_clientHandler);
            _hostResolver = new HostResolver();
            _httpClient = new HttpClient(_timeoutHandler);
            // Set to infinite so HttpClient never cancels on its own, leaving timeouts to
            // TimeoutHandler, which raises TimeoutException.
            _httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        /// <summary>
        /// Created on first access and then reused. AlternateClient is a separate instance with its
        /// own handler, headers and host map.
        /// </summary>
        public static RequestClient DefaultClient => s_DefaultClient ??= new RequestClient();

        public static RequestClient AlternateClient => s_AlternateClient ??= new RequestClient();

        public HttpRequestHeaders DefaultRequestHeaders => _httpClient.DefaultRequestHeaders;

        public IWebProxy Proxy
        {
            get { return _clientHandler.Proxy; }
            set { _clientHandler.Proxy = value; }
        }

        public int TimeoutSeconds
        {
            // The cast truncates fractional seconds, so a 2.7-second timeout reads back as 2.
            get => (int)_timeoutHandler.DefaultTimeout.TotalSeconds;
            set { _timeoutHandler.DefaultTimeout = TimeSpan.FromSeconds(value); }
        }

        public void SetProxyFromUri(Uri address)
        {
            Proxy = new WebProxy(address);
        }

        public void SetProxyFromString(string address)
        {
            Proxy = new WebProxy(address);
        }

        public void SetProxyFromIPAndPort(string ip, int port)
        {
            Proxy = new WebProxy(ip, port);
        }

        public void AddHostResolver(string originalHost, string destinationHost)
        {
            _hostResolver.MapHost(originalHost, destinationHost);
        }

        public void RemoveHostResolver(string originalHost)
        {
            _hostResolver.RemoveHost(originalHost);
        }

        public void ResolveHost(HttpRequestMessage request)
        {
            var uri = request.RequestUri;
            if (!_hostResolver.TryResolve(uri.Host, out var host))
            {
                return;
            }

            // UriBuilder keeps the scheme, port, path and query, so only the host part is
            // replaced.
            var builder = new UriBuilder(uri) { Host = host };
            request.RequestUri = builder.Uri;
        }

        public async UniTask<HttpResponseMessage> SendRequestAsync(HttpRequestMessage request,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead)
        {
            // This mutates the request itself, so the caller's RequestUri shows the rewritten host
            // afterwards.
            ResolveHost(request);
            return await _httpClient.SendAsync(request, completionOption);
        }

        public async UniTask WaitUntilNextFreeSpotAsync()
        {
            // With four calls counted as running, a fifth caller waits for a Set from
            // CallCompleted before counting itself in.
            if (_runningCalls >= k_ConcurrentCallLimit)
            {
                await _callLimitEvent.WaitAsync();
            }

            Interlocked.Increment(ref _runningCalls);
        }

        public void CallCompleted()
        {
            Interlocked.Decrement(ref _runningCalls);
            // If no caller is waiting, the event stays signalled and the next waiter passes
            // straight through.
            _callLimitEvent.Set();
        }
    }
}
