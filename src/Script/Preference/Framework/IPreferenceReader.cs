/*
 * Returns a preference's stored text by key, the counterpart of the writer's Write.
 */
namespace Script.Preference.Framework {
    public interface IPreferenceReader {
        string Read(string key);
    }
}
