/*
 * Parsing exception whose message ends with the offending source line; one overload also puts the
 * specific substring right after the message.
 */
using System;

namespace Studio.Application.Exceptions
{
    public class LDrawParsingException : SystemException
    {
        public LDrawParsingException(string message, string subStr, string originalLine)
            : base($"{message} {subStr}\n in line:\n{originalLine}") {
        }

        public LDrawParsingException(string message, string originalLine)
            : base ($"{message} \nin line:\n{originalLine}") {
        }

    }
}
