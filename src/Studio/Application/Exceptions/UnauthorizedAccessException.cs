/*
 * Application exception with no custom message; its name matches
 * System.UnauthorizedAccessException, so the namespace decides which one a catch block gets.
 */
using System;

namespace Studio.Application.Exceptions
{
    public class UnauthorizedAccessException : ApplicationException
    {
        public UnauthorizedAccessException(){}
        
    }
}
