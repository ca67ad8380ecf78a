/*
 * Adds per-request timeouts to an HTTP handler chain. Each send gets a token source linked to the
 * caller's token and cancelled after the timeout stored on the request, or after DefaultTimeout
 * when none is stored. A cancellation the caller did not request is then reported as
 * TimeoutException.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Studio.Common.Client.Default
{
    public class TimeoutHandler : DelegatingHandler
    {
        /// <summary>
        /// DefaultRequestClient.Timeout reads and writes this value in whole seconds.
        /// </summary>
        public TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(100);

        public TimeoutHandler(HttpMessageHandler innerHandler) : base(innerHandler)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request, CancellationToken cancelToken)
        {
            using (var cts = GetCancellationTokenSource(request, cancelToken))
            {
                try
                {
                    return await base.SendAsync(request, cts?.Token ?? cancelToken);
                }
                catch (OperationCanceledException) when (!cancelToken.IsCancellationRequested)
                {
                    // The filter tests the caller's token, not the linked one: if the caller
                    // cancelled, the original exception propagates; otherwise the timer fired, for
                    // example 30 seconds into a request whose timeout is 30 seconds.
                    throw new TimeoutException();
                }
            }
        }

        private CancellationTokenSource GetCancellationTokenSource(
            HttpRequestMessage request, CancellationToken cancelToken)
        {
            var timeout = request.GetTimeout() ?? DefaultTimeout;

            // this means the request is cancellable with the cancellation token only
            if (timeout == System.Threading.Timeout.InfiniteTimeSpan)
            {
                // Returning null leaves no timer; the using block accepts null, and SendAsync then
                // passes the caller's token.
                return null;
            }

            var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancelToken);
            tokenSource.CancelAfter(timeout);

            return tokenSource;
        }
    }
}
