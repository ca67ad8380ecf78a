/*
 * Value holder with change events; the changing handler gets the new value by ref, so it can
 * replace it, and SetValueWithoutNotify is a separate setter.
 */
namespace Studio.Common.Observables
{
    public interface IObservableValue<T>
    {
        T Value { get; set; }

        event ChangingEvent ValueChanging;
        event ChangeEvent ValueChanged;

        void SetValueWithoutNotify(T value);

        public delegate void ChangeEvent(T oldValue, T newValue);
        public delegate void ChangingEvent(T oldValue, ref T newValue);
    }
}
