/*
 * Application exception with no custom message or data of its own.
 */
using System;

namespace Studio.Application.Exceptions
{
    public class UnverifiedEmailException : ApplicationException
    {
        public UnverifiedEmailException(){}
    }
}
