/*
 * Application exception that can record the size limit in bytes; null means no limit was given.
 */
using System;

namespace Studio.Application.Exceptions
{
    public class MaxUploadSizeExceededException : ApplicationException
    {
        public int? MaxSizeBytes { get; }

        public MaxUploadSizeExceededException(int? maxSizeBytes = null)
        {
            MaxSizeBytes = maxSizeBytes;
        }
    }
}
