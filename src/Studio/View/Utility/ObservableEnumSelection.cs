/*
 * Holds a selected index into an array of option strings, where -1 means no selection and is
 * allowed only while AllowNone is set, together with a cached copy of the selected option's text.
 * Setting Value validates the index, raises ValueChanging, stores the value, raises ValueChanged
 * and raises StringValueChanged only if the text differs. StringValue, Options and AllowNone route
 * their changes through Value where the index moves, so the same checks and events apply;
 * SetValueWithoutNotify and the constructor with options change state without events. Replacing
 * Options keeps the selection by its text when that text is still present.
 */
using System;
using Studio.Common.Observables;
using Studio.UI.Dropdown;
using UnityEngine.UIElements;

namespace Studio.View.Utility
{
    public class ObservableEnumSelection : IObservableEnumSelection
    {
        /// <summary>
        /// Handlers get the new value by ref; whatever they leave in it is stored and reported to
        /// ValueChanged.
        /// </summary>
        public event IObservableValue<int>.ChangingEvent ValueChanging;
        public event IObservableValue<int>.ChangeEvent ValueChanged;
        public event IObservableValue<string>.ChangeEvent StringValueChanged;
        
        private string[] _options;
        private int _value;
        private string _stringValue;
        private bool _allowNone;
        
        public int Value
        {
            get => _value;
            set
            {
                // Valid indices run from -1 to Length - 1; with 3 options, -1, 0, 1 and 2 pass.
                if (value < -1 || value >= _options.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "Value is out of range of the options.");
                }

                if (!_allowNone && value == -1)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "Value of -1 (none) is not allowed when AllowNone is false.");
                }

                // An unchanged index returns without raising any event.
                if (_value == value)
                {
                    return;
                }
                
                var prevValue = _value;
                var prevStringValue = _stringValue;
                ValueChanging?.Invoke(prevValue, ref value);
                
                _value = value;
                _stringValue = IndexToString(_value);
                
                ValueChanged?.Invoke(prevValue, value);
                
                // Two indices can hold the same text: with options ["A", "A"], moving from 0 to 1
                // raises ValueChanged but not StringValueChanged.
                if (prevStringValue != _stringValue)
                {
                    StringValueChanged?.Invoke(prevStringValue, _stringValue);
                }
            }
        }

        public string StringValue
        {
            get => _stringValue;
            set
            {
                // Null maps to -1, which the Value setter rejects unless AllowNone is set.
                if (value == null)
                {
                    Value = -1;
                    return;
                }
                // Array.IndexOf returns the first match, so repeated texts resolve to the lowest
                // index.
                var index = StringToIndex(value);
                if (index == -1)
                {
                    throw new ArgumentException("The specified name does not exist in the options.", nameof(value));
                }
                Value = index;
            }
        }

        public string[] Options
        {
            get => _options;
            set
            {
                if (value == null || value.Length <= 0)
                {
                    throw new ArgumentException("Options cannot be null or empty", nameof(value));
                }

                var prevStringValue = _stringValue;
                var prevValue = _value;

                _options = value;

                //no value, no refreshing needed
                if (prevValue == -1)
                {
                    return;
                }
                
                //attempt to get the next index by name
                var nextIndex = StringToIndex(prevStringValue);
                // Example: with "High" selected at index 1, new options ["High", "Mid"] give index
                // 0, so Value moves to 0 with events. If the text is gone and AllowNone is off,
                // the selection falls back to index 0.
                if (nextIndex == -1)
                {
                    if (_allowNone)
                    {
                        Value = -1;
                        return;
                    }
                    if (_value != 0)
                    {
                        Value = 0;
                        return;
                    }
                    // Here the index is already 0, so the Value setter would return early; only
                    // the text is refreshed, with its event.
                    if (prevStringValue != _options[0])
                    {
                        _stringValue = _options[0];
                        StringValueChanged?.Invoke(prevStringValue, _stringValue);
                        return;
                    }
                }
                else
                {
                    if (nextIndex != prevValue)
                    {
                        Value = nextIndex;
                        return;
                    }
                    if (prevStringValue != _options[nextIndex])
                    {
                        _stringValue = _options[nextIndex];
                        StringValueChanged?.Invoke(prevStringValue, _stringValue);
                    }
                }
            }
        }
        public bool AllowNone
        {
            get => _allowNone;
            set
            {
                // Turning AllowNone off while nothing is selected first moves to index 0 with
                // events, because -1 would no longer be valid.
                if (_allowNone && !value && _value == -1)
                {
                    //valid no selection to invalid, set to first option selection
                    Value = 0;
                }
                _allowNone = value;
            }
        }

        public ObservableEnumSelection(string[] options, int value, bool allowNone = false)
        {
            if (options == null || options.Length <= 0)
            {
                throw new ArgumentException("Options cannot be null or empty", nameof(options));
            }
            _options = options;
            _allowNone = allowNone;
            // Starting at -1 makes a requested -1 return early with the text still null, and any
            // other index is stored with its text.
            _value = -1;
            SetValueWithoutNotify(value);
        }

        public ObservableEnumSelection()
        {
            // With no options, the Value setter accepts only -1 until Setup or Options supplies
            // some.
            _options = Array.Empty<string>();
            _value = -1;
            _stringValue = null;
            _allowNone = true;
        }

        public void Setup(string[] options, int initialValue = 0, bool allowNone = false)
        {
            if (options == null || options.Length <= 0)
            {
                throw new ArgumentException("Options cannot be null or empty", nameof(options));
            }
            if (initialValue < -1 || initialValue >= options.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(initialValue), "Initial value is out of range of the options.");
            }
            if (!allowNone && initialValue == -1)
            {
                throw new ArgumentOutOfRangeException(nameof(initialValue), "Initial value of -1 (none) is not allowed when AllowNone is false.");
            }
            
            _options = options;
            _allowNone = allowNone;

            // A different index goes through Value so the change events fire.
            if (_value != initialValue)
            {
                Value = initialValue;
                return;
            }
            
            // if the value is already the initial value, we so string value refresh
            if (IndexToString(initialValue) != _stringValue)
            {
                var prevStringValue = _stringValue;
                _stringValue = IndexToString(initialValue);
                StringValueChanged?.Invoke(prevStringValue, _stringValue);
            }
        }

        public string IndexToString(int index)
        {
            if (index < -1 || index >= _options.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(index), "Index is out of range of the options.");
            }

            // -1 maps to null, matching the text held when nothing is selected.
            return index >= 0 ? _options[index] : null;
        }

        public int StringToIndex(string option)
        {
            return Array.IndexOf(_options, option);
        }

        public void SetValueWithoutNotify(int value)
        {
            if (value < -1 || value >= _options.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(value), "Value is out of range of the options.");
            }
            if (!_allowNone && value == -1)
            {
                throw new ArgumentOutOfRangeException(nameof(value), "Value of -1 (none) is not allowed when AllowNone is false.");
            }
            // Unlike the Value setter, no event is raised here.
            if (_value == value)
            {
                return;
            }
            _value = value;
            _stringValue = IndexToString(_value);
        }
    }
}
