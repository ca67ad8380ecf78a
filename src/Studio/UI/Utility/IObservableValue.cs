/*
 * Describes a value holder that reports old and new values on change and can be set silently.
 */
namespace Studio.UI.Utility
{
    public interface IObservableValue<T>
    {
        public delegate void ChangeEvent(T oldValue, T newValue);

        T Value { get; set; }

        event IObservableValue<T>.ChangeEvent ValueChanged;

        void SetValueWithoutNotify(T value);
    }
}
