/*
 * Enforces a timeout on each request sent through it. It uses the timeout stored on the request by
 * SetTimeout, or else DefaultTimeout, which is 100 seconds unless set, for example through
 * RequestClient.TimeoutSeconds. That timeout is linked with the caller's token, and any
 * cancellation the caller did not request becomes a TimeoutException.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Studio.NorveVik
{
    public class TimeoutHandler : DelegatingHandler
    {
        public TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(100.0);

        public TimeoutHandler(HttpMessageHandler innerHandler) : base(innerHandler)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancelToken)
        {
            // The using statement disposes the linked source and its timer once the send finishes.
            // A null source, from an infinite timeout, is allowed.
            using var tokenSource = GetCancellationTokenSource(request, cancelToken);
            try
            {
                // With no source, the caller's token is passed on unchanged.
                return await base.SendAsync(request, tokenSource?.Token ?? cancelToken);
            }
            catch (OperationCanceledException) when (!cancelToken.IsCancellationRequested)
            {
                // The filter lets a cancellation the caller asked for propagate as is. Otherwise
                // the cancel came from the timer, and it surfaces as TimeoutException.
                throw new TimeoutException();
            }
        }

        private CancellationTokenSource GetCancellationTokenSource(HttpRequestMessage request,
            CancellationToken cancelToken)
        {
            var timeout = request.GetTimeout() ?? DefaultTimeout;
            // Timeout.InfiniteTimeSpan, minus one millisecond, means no timer at all.
            if (timeout == Timeout.InfiniteTimeSpan)
            {
                return null;
            }

            // CancellationTokenSource includes a timer which needs to be disposed.
            // If SendAsync completes without timing out, that timer isn't canceled/disposed by the base HttpClient.
            // However calling Dispose here will cancel the SendAsync operation.
            // So we have to make a CancellationToken that wraps the original, convert timeouts into TimeoutExceptions,
            // and get rid of the linked CancellationTokenSource created here.
            var innerCts = CancellationTokenSource.CreateLinkedTokenSource(cancelToken);
            // A zero timeout cancels at once, and any other negative value makes CancelAfter throw
            // ArgumentOutOfRangeException.
            innerCts.CancelAfter(timeout);
            return innerCts;
        }
    }
}
