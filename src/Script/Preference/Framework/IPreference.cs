/*
 * Describes one typed preference value with a default, events before and after a change, and a
 * setter that skips those events.
 */
namespace Script.Preference.Framework
{
    public interface IPreference<T>
    {
        event ChangingCallback ValueChanging;
        event ChangedCallback ValueChanged;
        T DefaultValue { get; }
        T Value { get; set; }
        void SetValueWithoutNotify(T value);

        public delegate void ChangedCallback(T oldValue, T newValue);

        /// <summary>
        /// Because newValue comes by ref, a handler can replace the value about to be set.
        /// </summary>
        public delegate void ChangingCallback(T oldValue, ref T newValue);
    }
}
