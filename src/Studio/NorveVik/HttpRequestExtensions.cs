/*
 * Stores a per-request timeout in HttpRequestMessage.Properties under a fixed key, so that a
 * handler further down the pipeline can read it. TimeoutHandler reads it through GetTimeout and
 * falls back to its own default when the result is null.
 */
using System;
using System.Net.Http;

namespace Studio.NorveVik
{
    public static class HttpRequestExtensions
    {
        private const string k_TimeoutPropertyKey = "RequestTimeout";

        public static void SetTimeout(this HttpRequestMessage request, TimeSpan? timeout)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Passing null still stores the key, with a null value. GetTimeout then reports null.
            request.Properties[k_TimeoutPropertyKey] = timeout;
        }

        public static TimeSpan? GetTimeout(this HttpRequestMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // A stored value that is not a TimeSpan, or a missing key, gives null.
            if (request.Properties.TryGetValue(k_TimeoutPropertyKey, out var value) && value is TimeSpan timeSpan)
            {
                return timeSpan;
            }

            return null;
        }
    }
}
