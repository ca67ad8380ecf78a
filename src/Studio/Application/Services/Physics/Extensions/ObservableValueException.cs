using System;

namespace Studio.Application.Services.Physics.Extensions
{
    /// <summary>
    /// Thrown when an observed value is set to something it may not hold, such as null.
    /// </summary>
    public class ObservableValueException : Exception
    {
        public ObservableValueException(string message) : base(message)
        {
        }
    }
}
