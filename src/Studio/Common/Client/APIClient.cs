/*
 * Sends one HTTP request built from a URL, a method and RequestOptions, and turns the reply into
 * an APIResponse. RequestAsync builds the address, creates the request through the injected
 * IRequestClient and sets the timeout; AddHeaders runs before SetBody because it returns the
 * Content-Type that SetBody attaches to the body. After sending, ReadResponseAsync collects the
 * headers and passes a 2xx body to Deserialize, or keeps any other body as error text. One JSON
 * settings object serves both request bodies and replies.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace Studio.Common.Client
{
    /// <summary>
    /// Turns <see cref="RequestOptions"/> into one HTTP request sent through the
    /// <see cref="IRequestClient"/>, and the response into an <see cref="APIResponse{T}"/>: the
    /// body is parsed as JSON into T for a success status and kept as error text otherwise.
    /// </summary>
    public class APIClient : IAPIClient
    {
        /// <summary>
        /// Matched ignoring case, so a content-type key in the options is still pulled out of the
        /// header list.
        /// </summary>
        private const string k_ContentTypeHeader = "Content-Type";

        private readonly IRequestClient _requestClient;

        /// <summary>
        /// Null members are left out of request JSON, and on reading a JSON null leaves the target
        /// member untouched.
        /// </summary>
        private readonly JsonSerializerSettings _serializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        public APIClient(IRequestClient requestClient)
        {
            _requestClient = requestClient ?? throw new ArgumentNullException(nameof(requestClient));
        }

        public async UniTask<APIResponse<T>> RequestAsync<T>(string url, HttpMethod method, RequestOptions options,
            IAPIClientConfiguration configuration, CancellationToken cancellationToken = default)
        {
            // A null options value becomes an empty one, so the steps below can use options
            // without checking it.
            options ??= new RequestOptions();

            var pathBuilder = new WebRequestPathBuilder(url);
            pathBuilder.AddPathParameters(options.PathParameters);
            pathBuilder.AddQueryParameters(options.QueryParameters);

            using var request = _requestClient.CreateRequest(method, pathBuilder.GetFullUri());

            // The configuration holds milliseconds, the request whole seconds.
            if (configuration != null && configuration.Timeout > 0)
            {
                // Math.Max keeps at least one second, so a 400 ms setting gives 1 s rather than 0;
                // a zero or negative value skips this and leaves the request's own timeout.
                request.Timeout = System.Math.Max(1, configuration.Timeout / 1000);
            }

            var contentType = AddHeaders(request, options, configuration);
            SetBody(request, options, contentType);

            using var result = await request.SendAsync(cancellationToken);
            // The using result is disposed only after ReadResponseAsync finishes, so the body can
            // still be read there.
            return await ReadResponseAsync<T>(result, cancellationToken);
        }

        /// <summary>
        /// Adds the option headers, then the configuration's default headers and user agent that
        /// the options do not already set. Returns the Content-Type, which goes with the body.
        /// </summary>
        private static string AddHeaders(IRequest request, RequestOptions options, IAPIClientConfiguration configuration)
        {
            string contentType = null;
            foreach (var header in options.HeaderParameters)
            {
                // Content-Type is not added as a header; only its first value is kept and returned
                // for the body.
                if (string.Equals(header.Key, k_ContentTypeHeader, StringComparison.OrdinalIgnoreCase))
                {
                    contentType = header.Value.FirstOrDefault();
                    continue;
                }

                foreach (var value in header.Value)
                {
                    request.AddHeader(header.Key, value);
                }
            }

            // A default header is added only when the options lack that key, so a per-call header
            // replaces the configured one.
            if (configuration?.DefaultHeaders != null)
            {
                foreach (var header in configuration.DefaultHeaders)
                {
                    if (!options.HeaderParameters.ContainsKey(header.Key))
                    {
                        request.AddHeader(header.Key, header.Value);
                    }
                }
            }

            if (!string.IsNullOrEmpty(configuration?.UserAgent) && !options.HeaderParameters.ContainsKey("User-Agent"))
            {
                request.AddHeader("User-Agent", configuration.UserAgent);
            }

            if (options.Cookies != null && options.Cookies.Count > 0)
            {
                // All cookies go into one header; cookies a=1 and b=2 become "a=1; b=2".
                request.AddHeader("Cookie", string.Join("; ", options.Cookies.Select(cookie => $"{cookie.Name}={cookie.Value}")));
            }

            return contentType;
        }

        /// <summary>
        /// A stream is sent as it is, a string as text, any other object as JSON; without data,
        /// form parameters are sent as multipart or URL-encoded form, following the content type.
        /// </summary>
        private void SetBody(IRequest request, RequestOptions options, string contentType)
        {
            if (options.Data is Stream stream)
            {
                request.SetBody(stream, contentType ?? "application/octet-stream");
            }
            else if (options.Data is string text && !ClientUtils.IsJsonMime(contentType))
            {
                request.SetBody(text, contentType ?? "text/plain");
            }
            else if (options.Data != null)
            {
                // Reached by any non-stream object and by a string under a JSON content type,
                // which JsonConvert writes with surrounding quotes.
                request.SetBody(JsonConvert.SerializeObject(options.Data, _serializerSettings), contentType ?? "application/json");
            }
            else if (options.FormParameters?.Count > 0 || options.FileParameters?.Count > 0)
            {
                // Multipart is used only when the options name it; any other or no content type
                // gives a URL-encoded form.
                if (string.Equals(contentType, "multipart/form-data", StringComparison.OrdinalIgnoreCase))
                {
                    var multipart = new MultipartFormDataContent();
                    foreach (var parameter in options.FormParameters)
                    {
                        multipart.Add(new StringContent(parameter.Value ?? string.Empty), parameter.Key);
                    }
                    foreach (var file in options.FileParameters)
                    {
                        // The key serves both as the part name and as its file name.
                        multipart.Add(new StreamContent(file.Value), file.Key, file.Key);
                    }

                    // MultipartFormDataContent sets its own Content-Type with the boundary, so
                    // contentType is not passed here.
                    request.SetBody(multipart);
                }
                else
                {
                    // Keys and values are percent-encoded and pairs joined with &, so key "a b"
                    // with value "x&y" becomes a%20b=x%26y, and a null value gives "key=".
                    var form = string.Join("&", options.FormParameters.Select(parameter =>
                        Uri.EscapeDataString(parameter.Key) + "=" + Uri.EscapeDataString(parameter.Value ?? string.Empty)));
                    request.SetBody(form, "application/x-www-form-urlencoded");
                }
            }
        }

        private async UniTask<APIResponse<T>> ReadResponseAsync<T>(IRequestResult result, CancellationToken cancellationToken)
        {
            // Header names are compared ignoring case, so Content-Type and content-type fall under
            // one key.
            var headers = new Multimap<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var header in result.GetHeaders())
            {
                headers.Add(header.Key, header.Value);
            }

            var statusCode = result.StatusCode;
            // Only 2xx counts as success; any 3xx that reaches here is treated as an error.
            var isSuccess = (int)statusCode >= 200 && (int)statusCode < 300;

            // A Stream target is read raw only on success; an error reply for a Stream call falls
            // through to the string path below.
            if (isSuccess && typeof(Stream).IsAssignableFrom(typeof(T)))
            {
                // The result is disposed after this call, so the body is copied out first.
                var memory = new MemoryStream();
                using (var content = await result.ReadContentAsStreamAsync(cancellationToken))
                {
                    await content.CopyToAsync(memory);
                }

                // Rewound so the caller reads from the start; this stream is not disposed here, so
                // it is left to the caller.
                memory.Position = 0;
                return new APIResponse<T>(statusCode, headers, (T)(object)memory, null);
            }

            var rawContent = await result.ReadContentAsStringAsync(cancellationToken);

            if (!isSuccess)
            {
                // On failure Data is default, and an empty body falls back to the reason phrase,
                // so a bare 503 still gives readable error text.
                return new APIResponse<T>(statusCode, headers, default, rawContent)
                {
                    ErrorText = string.IsNullOrEmpty(rawContent) ? result.ReasonPhrase : rawContent
                };
            }

            return new APIResponse<T>(statusCode, headers, Deserialize<T>(statusCode, rawContent), rawContent);
        }

        private T Deserialize<T>(HttpStatusCode statusCode, string rawContent)
        {
            // Checked before the blank test, so a string target gets the body unchanged, even when
            // empty.
            if (typeof(T) == typeof(string))
            {
                return (T)(object)rawContent;
            }

            // A blank body, as from a 204, gives default, which is null for reference types.
            if (string.IsNullOrWhiteSpace(rawContent))
            {
                return default;
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(rawContent, _serializerSettings);
            }
            catch (JsonException)
            {
                // Only JSON errors are wrapped, with the status, target type and body; other
                // exceptions pass through unchanged.
                throw new UnexpectedResponseException(statusCode, typeof(T), rawContent);
            }
        }
    }
}
