using Serilog.Core;
using Serilog.Events;

namespace Studio.Application.Logging.Serilog.DestructuringPolicy
{
    /// <summary>
    /// Helper class to reduce boilerplate for implementing custom destructuring policies.
    /// </summary>
    public abstract class CustomDestructuringPolicy<T> : IDestructuringPolicy
    {
        /// <summary>
        /// Destructures the input and produces a log event property value.
        /// </summary>
        /// <param name="input">The input parameter to destructure.</param>
        /// <param name="result">The destructured log event property value.</param>
        protected abstract void Destructure(T input, out LogEventPropertyValue result);

        /// <summary>
        /// Serilog asks every policy in turn. Returning false for other types lets the next policy
        /// or the default handling take over.
        /// </summary>
        public bool TryDestructure(
            object value,
            ILogEventPropertyValueFactory propertyValueFactory,
            out LogEventPropertyValue result)
        {
            if (value is T input)
            {
                Destructure(input, out result);
                return true;
            }

            result = null;
            return false;
        }
    }
}
