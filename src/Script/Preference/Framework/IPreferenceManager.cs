/*
 * Declares loading and saving of preferences as two parameterless operations.
 */
namespace Script.Preference.Framework {
    public interface IPreferenceManager {
        void Load();
        void Save();
    }
}
