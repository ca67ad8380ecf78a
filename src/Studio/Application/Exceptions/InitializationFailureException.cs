/*
 * Application exception with a fixed initialization message that keeps the original exception as
 * its inner exception.
 */
using System;

namespace Studio.Application.Exceptions
{
    public class InitializationFailureException : ApplicationException
    {
        public InitializationFailureException(Exception innerException)
            : base("An error occurred during initialization.", innerException)
        {
        }
    }
}
