using System;

namespace Studio.UI.Utility
{
    /// <summary>
    /// Thrown by a ValueChanging handler to refuse a new value; the throw leaves the old value
    /// stored, because ObservableValue stores the value only after the handlers have run.
    /// </summary>
    public class ObservableValueException : Exception
    {
        public ObservableValueException(string message) : base(message)
        {
        }
    }
}
