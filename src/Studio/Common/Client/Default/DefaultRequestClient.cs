/*
 * Wraps one HttpClient behind the IRequest and IRequestResult abstractions. CreateRequest hands
 * out Request objects that share the client's handler chain, host mapping and disposal token, and
 * each send returns a RequestResult over the HttpResponseMessage. The chain is HttpClient, then
 * TimeoutHandler, then HttpClientHandler, with HttpClient's own timeout disabled so that only
 * TimeoutHandler enforces timeouts. SendAsync waits on a limit of four concurrent calls, kept by a
 * shared counter and an auto-reset event, runs the exchange on the thread pool and then returns to
 * the main thread. Disposing the client cancels the shared token, which aborts pending sends of
 * every request it created.
 */
using Cysharp.Threading.Tasks;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Studio.NorveVik;

namespace Studio.Common.Client.Default
{
    public class DefaultRequestClient : IRequestClient, IDisposable
    {
        /// <summary>
        /// Number of callers allowed past WaitUntilNextFreeSpotAsync before further callers wait on
        /// _callLimitEvent.
        /// </summary>
        private const int k_ConcurrentCallLimit = 4;

        /// <summary>
        /// Calls currently holding a slot; always changed through Interlocked, incremented after
        /// the wait and decremented in CallCompleted.
        /// </summary>
        private int _runningCalls;
        private readonly UniTaskAsyncAutoResetEvent _callLimitEvent;

        /// <summary>
        /// Its token is linked into every send of every Request created by this client; Dispose
        /// cancels it.
        /// </summary>
        private readonly CancellationTokenSource _disposalCancellationTokenSource
            = new CancellationTokenSource();

        private readonly HttpClientHandler _clientHandler;
        private readonly HttpClient _httpClient;
        private readonly TimeoutHandler _timeoutHandler;
        private readonly HostResolver _hostResolver;

        public HttpRequestHeaders DefaultRequestHeaders => _httpClient.DefaultRequestHeaders;

        /// <summary>
        /// HttpClientHandler rejects property changes once it has sent a request, so the proxy must
        /// be set before the first send.
        /// </summary>
        public IWebProxy Proxy
        {
            get => _clientHandler.Proxy;
            set => _clientHandler.Proxy = value;
        }

        /// <summary>
        /// Whole seconds of the fallback timeout used by TimeoutHandler for requests that store
        /// none; it is 100 unless changed, and setting 0 makes such requests time out at once.
        /// </summary>
        public int Timeout
        {
            get => (int)_timeoutHandler.DefaultTimeout.TotalSeconds;
            set => _timeoutHandler.DefaultTimeout = TimeSpan.FromSeconds(value);
        }

        public DefaultRequestClient(WebProxy proxy = null)
        {
            _runningCalls = 0;
            _callLimitEvent = new UniTaskAsyncAutoResetEvent();
            // UseCookies is off, so the handler keeps no cookie container and any cookies must
            // travel as explicit headers; gzip and deflate bodies are decompressed before reading.
            _clientHandler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                UseCookies = false,
                Proxy = proxy
            };
            _timeoutHandler = new TimeoutHandler(_clientHandler);
            // An infinite HttpClient.Timeout leaves timing to TimeoutHandler, so a per-request
            // value can be longer or shorter than the default, and a timeout arrives as
            // TimeoutException rather than a cancellation.
            _httpClient = new HttpClient(_timeoutHandler)
            {
                Timeout = System.Threading.Timeout.InfiniteTimeSpan
            };
            _hostResolver = new HostResolver();
        }

        /// <summary>
        /// The three proxy setters only build a WebProxy and assign it through Proxy, so the same
        /// before-first-send rule applies.
        /// </summary>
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

        /// <summary>
        /// After a call is completed with <see cref="CallCompleted"/>,
        /// any of the waiting calls will automatically continue.
        /// </summary>
        public async UniTask WaitUntilNextFreeSpotAsync()
        {
            // Example: with four calls running, a fifth caller waits here; when one finishes,
            // CallCompleted drops the count to 3 and sets the event, the fifth resumes and the
            // increment below brings the count back to 4.
            if (_runningCalls >= k_ConcurrentCallLimit)
            {
                await _callLimitEvent.WaitAsync();
            }

            // The slot is taken after the wait, so every caller that gets past this point must
            // call CallCompleted exactly once afterwards.
            Interlocked.Increment(ref _runningCalls);
        }

        /// <summary>
        /// After a call to this is made, further waiting calls
        /// are allowed to continue.
        /// </summary>
        public void CallCompleted()
        {
            Interlocked.Decrement(ref _runningCalls);
            // Releases the oldest queued waiter, or if none is queued stores one signal that lets
            // the next caller who finds the limit reached through without waiting.
            _callLimitEvent.Set();
        }

        public IRequest CreateRequest(HttpMethod method, string url)
        {
            // Passing the disposal token ties every request to the client's lifetime.
            return new Request(this, method, url, _disposalCancellationTokenSource.Token);
        }

        /// <summary>
        /// Owns one HttpRequestMessage that is configured through the setters and sent by SendAsync
        /// or SendSync; Dispose releases the message.
        /// </summary>
        private class Request : IRequest
        {
            private readonly DefaultRequestClient _client;
            private readonly HttpRequestMessage _request;

            private readonly CancellationToken
                _parentCancellationToken; // this is used on DefaultRequestClient.Dispose()

            public string Url
            {
                get => _request.RequestUri.ToString();
                set => _request.RequestUri = new Uri(value);
            }

            public HttpMethod Method
            {
                get => _request.Method;
                set => _request.Method = value;
            }

            public int Timeout
            {
                // Example: a request set to 30 reports 30; one that never set a value reports the
                // client's Timeout, 100 by default.
                get => (int?)_request.GetTimeout()?.TotalSeconds ?? _client.Timeout;
                set => _request.SetTimeout(TimeSpan.FromSeconds(value));
            }

            public Request(DefaultRequestClient client, HttpMethod method, string url,
                CancellationToken parentCancellationToken)
            {
                _client = client;
                _parentCancellationToken = parentCancellationToken;
                _request = new HttpRequestMessage(method, url);
            }

            public void AddHeader(string key, string value)
            {
                // Validated by HttpRequestHeaders, which refuses content headers such as
                // Content-Type; those have to go through SetBody.
                _request.Headers.Add(key, value);
            }

            public void SetBody(string content, string contentType)
            {
                // Replaces any earlier body; contentType must be a bare media type, because
                // MediaTypeHeaderValue rejects a value that carries parameters.
                _request.Content = new StringContent(content)
                {
                    Headers = { ContentType = new MediaTypeHeaderValue(contentType) }
                };
            }

            public void SetBody(Stream content, string contentType)
            {
                // The stream becomes the request's content and is disposed together with the
                // request.
                _request.Content = new StreamContent(content)
                {
                    Headers = { ContentType = new MediaTypeHeaderValue(contentType) }
                };
            }

            public void SetBody(MultipartFormDataContent multipartFormDataContent)
            {
                _request.Content = multipartFormDataContent;
            }

            public async UniTask<IRequestResult> SendAsync(CancellationToken cancellationToken = default)
            {
                // Either the client's disposal or the caller's token cancels the send; the linked
                // source is disposed when the method ends.
                using var linkedCancellationTokenSource = CancellationTokenSource
                    .CreateLinkedTokenSource(_parentCancellationToken, cancellationToken);
                var linkedToken = linkedCancellationTokenSource.Token;

                // The slot is taken before the try, so the finally block releases only a slot that
                // was actually acquired.
                await _client.WaitUntilNextFreeSpotAsync();

                try
                {
                    // Checked before and after the thread switch, so a cancellation that arrives
                    // while waiting for a slot or switching stops the call before any network
                    // work.
                    linkedToken.ThrowIfCancellationRequested();

                    // switch to thread pool,
                    // because it will shorten the time we spend on synchronized context by a lot
                    await UniTask.SwitchToThreadPool();

                    linkedToken.ThrowIfCancellationRequested();

                    try
                    {
                        // Rewrites the message's URI in place, so Url reads the mapped host
                        // afterwards.
                        _client.ResolveHost(_request);
                        var response = await _client._httpClient.SendAsync(_request, linkedToken);
                        return new RequestResult(response);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is rethrown unchanged; TimeoutException from TimeoutHandler
                        // is not an OperationCanceledException, so it takes the next branch and is
                        // wrapped in ConnectionException.
                        throw;
                    }
                    catch (Exception e)
                    {
                        throw new ConnectionException(e);
                    }
                }
                finally
                {
                    // Runs on the thread pool thread and releases the slot even when the send
                    // failed or was cancelled, before switching back.
                    _client.CallCompleted();

                    // switch back to main thread
                    await UniTask.SwitchToMainThread();

                    // Even with a response in hand, a cancellation that happened meanwhile ends
                    // the call with OperationCanceledException on the main thread.
                    linkedToken.ThrowIfCancellationRequested();
                }
            }

            /// <summary>
            /// Blocks the calling thread and does not take a slot from the concurrency limit.
            /// </summary>
            public IRequestResult SendSync(CancellationToken cancellationToken = default)
            {
                using var linkedCancellationTokenSource = CancellationTokenSource
                    .CreateLinkedTokenSource(_parentCancellationToken, cancellationToken);
                var linkedToken = linkedCancellationTokenSource.Token;

                try
                {
                    // Task.Run moves the send off the calling thread and .Result blocks until it
                    // ends, wrapping any failure, cancellation included, in AggregateException,
                    // which the general catch turns into ConnectionException.
                    _client.ResolveHost(_request);

                    // there may be a deadlock if we just call HttpClient.SendAsync(...).Result,
                    // it seems like it waits to continue on the main thread
                    var response = Task.Run(() => _client._httpClient.SendAsync(_request, linkedToken), linkedToken)
                        .Result;
                    return new RequestResult(response);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new ConnectionException(e);
                }
            }

            public void Dispose()
            {
                // Disposing the message also disposes its content, including a stream passed to
                // SetBody.
                _request.Dispose();
            }
        }

        /// <summary>
        /// Owns the HttpResponseMessage; disposing the result disposes the response.
        /// </summary>
        public class RequestResult : IRequestResult
        {
            private readonly HttpResponseMessage _response;

            public HttpStatusCode StatusCode => _response.StatusCode;

            public string ReasonPhrase => _response.ReasonPhrase;

            /// <summary>
            /// Gives 0 when there is no content or the length is unknown, for example with a
            /// chunked response.
            /// </summary>
            public long ContentLength => _response.Content?.Headers.ContentLength ?? default;

            public string ContentType => _response.Content?.Headers.ContentType?.MediaType;

            public RequestResult(HttpResponseMessage response)
            {
                _response = response;
            }

            public bool TryGetHeader(string key, out string value)
            {
                // Searches the response headers first, then the content headers; only the first
                // value is returned.
                if (!_response.Headers.TryGetValues(key, out var values)
                    && !_response.Content.Headers.TryGetValues(key, out values))
                {
                    value = null;
                    return false;
                }

                value = values.FirstOrDefault();
                return true;
            }

            public bool TryGetHeaderMultiple(string key, out System.Collections.Generic.IEnumerable<string> values)
            {
                // Returns the values from the first collection that holds the key, or false with
                // null values when neither does.
                return _response.Headers.TryGetValues(key, out values)
                       || _response.Content.Headers.TryGetValues(key, out values);
            }

            public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>>
                GetHeaders()
            {
                // Only response headers are listed, not content headers such as Content-Type; a
                // header with two values yields two pairs with the same key.
                return _response.Headers
                    .SelectMany(header =>
                        header.Value.Select(value =>
                            new System.Collections.Generic.KeyValuePair<string, string>(header.Key, value)));
            }

            public async UniTask<string> ReadContentAsStringAsync(CancellationToken cancellationToken
                = default)
            {
                // The token is checked only after the read has finished; the read itself is not
                // cancelled.
                var content = await _response.Content.ReadAsStringAsync();
                cancellationToken.ThrowIfCancellationRequested();
                return content;
            }

            public string ReadContentAsStringSync()
            {
                // Blocks on a thread pool task; failures arrive wrapped in AggregateException.
                return Task.Run(() => _response.Content.ReadAsStringAsync()).Result;
            }

            public async UniTask<Stream> ReadContentAsStreamAsync(CancellationToken cancellationToken = default)
            {
                var content = await _response.Content.ReadAsStreamAsync();
                cancellationToken.ThrowIfCancellationRequested();
                return content;
            }

            public Stream ReadContentAsStreamSync()
            {
                return Task.Run(() => _response.Content.ReadAsStreamAsync()).Result;
            }

            public void EnsureSuccessStatusCode()
            {
                // Throws HttpRequestException when the status is outside 200 to 299.
                _response.EnsureSuccessStatusCode();
            }

            public void Dispose()
            {
                _response.Dispose();
            }
        }

        /// <summary>
        /// Mappings are looked up at send time, so they also affect requests created earlier but
        /// sent later.
        /// </summary>
        public void AddHostResolver(string originalHost, string destinationHost)
        {
            _hostResolver.MapHost(originalHost, destinationHost);
        }

        public void RemoveHostResolver(string originalHost)
        {
            _hostResolver.RemoveHost(originalHost);
        }

        private void ResolveHost(HttpRequestMessage request)
        {
            var uri = request.RequestUri;
            // Hosts without a mapping leave the request untouched.
            if (!_hostResolver.TryResolve(uri.Host, out var destinationHost))
            {
                return;
            }

            var builder = new UriBuilder(uri);
            builder.Host = destinationHost;

            request.RequestUri = builder.Uri;
        }

        /// <summary>
        /// Required by Zenject
        /// </summary>
        public void Dispose()
        {
            // cancel any pending requests
            _disposalCancellationTokenSource?.Cancel();

            // The token is cancelled first, so sends still in flight end with cancellation before
            // the handlers are disposed.
            _httpClient?.Dispose();
            _clientHandler?.Dispose();
            _timeoutHandler?.Dispose();
        }
    }
}
