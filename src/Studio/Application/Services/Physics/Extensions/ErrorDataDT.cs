using System;

namespace Studio.Application.Services.Physics.Extensions
{
    /// <summary>
    /// One part that could not be resolved when a model was saved, written as JSON into the
    /// saved file (errorPartList.err) so the next open can report it.
    /// </summary>
    [Serializable]
    public class ErrorDataDT
    {
        public string blItemNo;
        public int errorCode;
    }
}
