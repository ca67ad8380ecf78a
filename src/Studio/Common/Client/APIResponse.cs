using System.Net;

namespace Studio.Common.Client
{
    /// <summary>
    /// The answer to one API call: the HTTP status, the headers, the raw body and, for a success
    /// status, the body parsed as T. A failure status is carried, not thrown, until
    /// EnsureSuccessStatusCode is called.
    /// </summary>
    public class APIResponse<T>
    {
        public HttpStatusCode StatusCode { get; }

        public Multimap<string, string> Headers { get; }

        /// <summary>
        /// The parsed body; default(T) when the status is not a success.
        /// </summary>
        public T Data { get; }

        /// <summary>
        /// The body as text, as the server sent it.
        /// </summary>
        public string RawContent { get; }

        /// <summary>
        /// The body of a failure response (or the reason phrase when the body is empty); null on
        /// success.
        /// </summary>
        public string ErrorText { get; set; }

        /// <summary>
        /// True for every 2xx status.
        /// </summary>
        public bool StatusCodeIsOk => (int)StatusCode >= 200 && (int)StatusCode < 300;

        public APIResponse(HttpStatusCode statusCode, Multimap<string, string> headers, T data, string rawContent)
        {
            StatusCode = statusCode;
            Headers = headers ?? new Multimap<string, string>();
            Data = data;
            RawContent = rawContent;
        }

        public APIResponse(HttpStatusCode statusCode, T data)
            : this(statusCode, null, data, null)
        {
        }

        /// <summary>
        /// Throws an <see cref="APIException"/> carrying the status code and the body when the
        /// status is not 2xx.
        /// </summary>
        public void EnsureSuccessStatusCode()
        {
            if (StatusCodeIsOk)
            {
                return;
            }

            throw new APIException((int)StatusCode,
                $"Error calling API: {(int)StatusCode} {StatusCode}: {ErrorText ?? RawContent}",
                RawContent ?? ErrorText ?? string.Empty, Headers);
        }
    }
}
