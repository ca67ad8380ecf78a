/*
 * Stores a preference's serialized text under a string key, the counterpart of Read.
 */
namespace Script.Preference.Framework {
    public interface IPreferenceWriter {
        void Write(string key, string contents);
    }
}
