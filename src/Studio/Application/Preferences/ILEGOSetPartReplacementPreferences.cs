/*
 * A string key-value store for set part replacements. Changes are announced through ValueChanging
 * and ValueChanged, whose callbacks receive the key, the old value and the new value.
 */
namespace Studio.Application.Preferences
{
    public interface ILEGOSetPartReplacementPreferences
    {
        public delegate void ChangeCallback(string key, string oldValue, string newValue);
        event ILEGOSetPartReplacementPreferences.ChangeCallback ValueChanging;
        event ILEGOSetPartReplacementPreferences.ChangeCallback ValueChanged;

        bool TryGetValue(string key, out string value);
        void SetValue(string key, string value);
    }
}
