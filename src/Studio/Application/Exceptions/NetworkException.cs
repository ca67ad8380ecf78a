/*
 * Base network exception; the two-argument form appends the request URL on a new line after the
 * message.
 */
using System;

namespace Studio.Application.Exceptions
{
    public class NetworkException : Exception
    {
        public NetworkException(string message) : base(message)
        {
        }

        public NetworkException(string message, string requestURL)
            : base($"{message}\nRequest URL: {requestURL}")
        {

        }
    }
}
