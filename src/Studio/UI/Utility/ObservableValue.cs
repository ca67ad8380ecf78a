/*
 * Stores a value and, when an assignment through Value differs from the current one under the
 * default equality comparer, raises ValueChanging and then ValueChanged; the constructors and
 * SetValueWithoutNotify store it without raising either event.
 */
using System.Collections.Generic;
using Studio.Common.Observables;

namespace Studio.UI.Utility
{
    public class ObservableValue<T> : IObservableValue<T>
    {
        private T _value;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;

                var oldValue = _value;
                // ValueChanging handlers may replace the value by ref before it is stored.
                ValueChanging?.Invoke(oldValue, ref value);
                _value = value;
                // ValueChanged gets the value as it stands after ValueChanging handlers ran, so it
                // can differ from what the caller assigned.
                ValueChanged?.Invoke(oldValue, value);
            }
        }

        public event IObservableValue<T>.ChangingEvent ValueChanging;
        public event IObservableValue<T>.ChangeEvent ValueChanged;

        public ObservableValue()
        {
        }

        public ObservableValue(T value)
        {
            _value = value;
        }

        public void SetValueWithoutNotify(T value)
        {
            _value = value;
        }
    }
}
