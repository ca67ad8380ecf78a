/*
 * Network exception for web service errors that can carry an HTTP status code and reason phrase,
 * which are also appended to the message.
 */
using System.Net;

namespace Studio.Application.Exceptions
{
    public class StudioWebServiceException : NetworkException
    {
        public HttpStatusCode StatusCode { get; }
        public string ReasonPhrase { get; }

        /// <summary>
        /// With this overload StatusCode keeps its default value of zero and ReasonPhrase stays
        /// null.
        /// </summary>
        public StudioWebServiceException(string message) : base(message)
        {

        }

        public StudioWebServiceException(string message, HttpStatusCode statusCode, string reasonPhrase)
            : base($"{message} ({statusCode}: {reasonPhrase})")
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }
    }
}
