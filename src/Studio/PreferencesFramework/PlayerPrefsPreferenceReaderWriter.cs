/*
 * Stores serialized preferences as strings in Unity's PlayerPrefs, one entry per key.
 */
using UnityEngine;

namespace Studio.PreferencesFramework
{
    public class PlayerPrefsPreferenceReaderWriter : IPreferenceReader, IPreferenceWriter
    {
        public string Read(string key)
        {
            var storedValue = PlayerPrefs.GetString(key);
            // PlayerPrefs.GetString returns an empty string for a missing key, so both missing and
            // empty entries come back as null. Callers treat null as "nothing stored".
            if(string.IsNullOrEmpty(storedValue))
                return null;
            return storedValue;
        }

        public void Write(string key, string contents)
        {
            PlayerPrefs.SetString(key, contents);
        }

        public void Delete(string key)
        {
            PlayerPrefs.DeleteKey(key);
        }
    }
}
