using System;

namespace Studio.Common.Client
{
    /// <summary>
    /// An API call that failed: ErrorCode is the HTTP status (or 400 for a missing required
    /// parameter), ErrorContent the body the server answered with.
    /// </summary>
    public class APIException : Exception
    {
        public int ErrorCode { get; set; }

        public object ErrorContent { get; private set; }

        public Multimap<string, string> Headers { get; private set; }

        public APIException()
        {
        }

        public APIException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public APIException(int errorCode, string message, object errorContent = null,
            Multimap<string, string> headers = null) : base(message)
        {
            ErrorCode = errorCode;
            ErrorContent = errorContent;
            Headers = headers;
        }
    }
}
