/*
 * Stores and reads an optional per-request timeout in the HttpRequestMessage property bag under
 * one fixed key; Request.Timeout writes it there and TimeoutHandler reads it.
 */
using System;
using System.Net.Http;

namespace Studio.Common.Client.Default
{
    public static class HttpRequestExtensions
    {
        private const string k_TimeoutPropertyKey = "RequestTimeout";

        public static void SetTimeout(this HttpRequestMessage request, TimeSpan? timeout)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Storing null keeps the key, but GetTimeout treats the boxed null as no value, so the
            // default applies again.
            request.Properties[k_TimeoutPropertyKey] = timeout;
        }

        public static TimeSpan? GetTimeout(this HttpRequestMessage request)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Only a stored TimeSpan counts; a missing key or any other value gives null.
            if (request.Properties.TryGetValue(k_TimeoutPropertyKey, out var value)
                && value is TimeSpan timeSpan)
            {
                return timeSpan;
            }

            return null;
        }
    }
}
