/*
 * Holds one preference value in a ScriptableObject asset, with a serialized default and a runtime
 * value that is not serialized. Setting Value skips values equal to the current one. Otherwise it
 * lets ValueChanging handlers rewrite or veto the new value, then stores it and raises
 * ValueChanged.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Studio.PreferencesFramework
{
    public class PreferenceBase<T> : ScriptableObject, IPreference<T>
    {
        [SerializeField]
        private T _defaultValue;
        
        private T _value;

        /// <inheritdoc />
        public event IPreference<T>.ChangingCallback ValueChanging;

        /// <inheritdoc />
        public event IPreference<T>.ChangedCallback ValueChanged;

        /// <inheritdoc />
        public virtual T DefaultValue => _defaultValue;

        /// <inheritdoc />
        public virtual T Value
        {
            get => _value;
            set
            {
                // The equality check runs on the incoming value before any ValueChanging handler
                // can rewrite it.
                if(Equals(value, _value))
                    return;
                
                T oldValue = _value;
                try
                {
                    ValueChanging?.Invoke(oldValue, ref value);
                }
                catch (PreferenceValueException)
                {
                    // A PreferenceValueException from any handler cancels the change silently: the
                    // stored value stays as it was and ValueChanged is not raised. Other
                    // exceptions propagate to the caller.
                    return;
                }
                
                _value = value;
                ValueChanged?.Invoke(oldValue, value);
            }
        }
        
        /// <inheritdoc />
        public void SetValueWithoutNotify(T value)
        {
            _value = value;
        }

        protected virtual void OnEnable()
        {
            // The runtime value restarts at default(T) each time the asset is enabled, not at
            // DefaultValue.
            _value = default;
        }
    }
}
