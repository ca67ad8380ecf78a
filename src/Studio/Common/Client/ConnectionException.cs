using System;

namespace Studio.Common.Client
{
    /// <summary>
    /// The request could not be sent or no response arrived (no network, refused connection,
    /// timeout of the transport). The original error is the inner exception.
    /// </summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(Exception innerException)
            : base(innerException?.Message ?? "Connection failed", innerException)
        {
        }

        public ConnectionException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
