/*
 * Exception for a response whose data did not match the expected type; it keeps the numeric HTTP
 * status as ErrorCode.
 */
using System;
using System.Net;

namespace Studio.Common.Client
{
    public class UnexpectedResponseException : Exception
    {
        public int ErrorCode { get; private set; }

        public UnexpectedResponseException(HttpStatusCode statusCode, Type type, string extra = "")
            : base(CreateMessage(statusCode, type, extra))
        {
            ErrorCode = (int)statusCode;
        }

        private static string CreateMessage(HttpStatusCode statusCode, Type type, string extra)
        {
            // Example: NotFound, typeof(string) and "x" give "httpcode=NotFound, expected String
            // but got data: x"; the enum name appears, not the number.
            return $"httpcode={statusCode}, expected {type.Name} but got data: {extra}";
        }
    }
}
