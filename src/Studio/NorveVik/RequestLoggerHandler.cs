/*
 * A delegating handler that builds one log entry per request. The entry holds the request line and
 * headers with the Authorization value masked, then the body, or only the part headers for
 * multipart content. It then adds the response and its body, and writes everything with a single
 * Debug.Log once the response has arrived. One StringBuilder field holds the text and is reused
 * across calls.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Studio.NorveVik
{
    /// <summary>
    /// <para>HttpClient message handler which logs request and response messages. Add it to a
    /// <see cref="System.Net.Http.HttpClient"/>'s handler chain to add logging.</para>
    /// 
    /// <para>If a string is used as the request's content, this handler will log the string. However if
    /// <see cref="System.Net.Http.MultipartFormDataContent"/> is used for the request's content, only the
    /// headers of its parts are logged.</para>
    /// </summary>
    public class RequestLoggerHandler : DelegatingHandler
    {
        private readonly StringBuilder _stringBuilder;

        public RequestLoggerHandler(DelegatingHandler innerHandler) : base(innerHandler)
        {
            _stringBuilder = new StringBuilder();
        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            // The builder is instance state shared by every call, so it is cleared before each new
            // entry.
            _stringBuilder.Clear();
            _stringBuilder.AppendLine("Request:");
            var requestText = request.ToString();
            var authorization = request.Headers.Authorization?.ToString();
            if (!string.IsNullOrEmpty(authorization))
            {
                // Every occurrence of the full Authorization header text, scheme and parameter, is
                // replaced with "***".
                requestText = requestText.Replace(authorization, "***");
            }
            _stringBuilder.AppendLine(requestText);
            
            if (request.Content != null)
            {
                var multipart = request.Content as MultipartFormDataContent;
                if (multipart != null)
                {
                    _stringBuilder.AppendLine("MultipartFormData (Content will not be shown)");
                    foreach (var content in multipart)
                    {
                        _stringBuilder.AppendLine(content.Headers.ToString());
                    }
                }
                else
                {
                    // Append adds no line break; the AppendLine below ends the body.
                    _stringBuilder.Append(await request.Content.ReadAsStringAsync());
                }
            }
            _stringBuilder.AppendLine();

            // Nothing is logged if the inner send throws, because the log is written only after
            // the response arrives.
            var response = await base.SendAsync(request, cancellationToken);
            _stringBuilder.AppendLine("Response:");
            _stringBuilder.AppendLine(response.ToString());
            
            if (response.Content != null)
            {
                // The response body is read as a string here, before the response is returned to
                // the caller.
                _stringBuilder.AppendLine(await response.Content.ReadAsStringAsync());
            }

            _stringBuilder.AppendLine();
            Debug.Log(_stringBuilder.ToString());
            return response;
        }
    }
}
