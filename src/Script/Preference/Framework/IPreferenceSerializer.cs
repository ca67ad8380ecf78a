/*
 * Turns preference values into text and back; Deserialize also receives the current value, which
 * may be null.
 */
using JetBrains.Annotations;

namespace Script.Preference.Framework {
    public interface IPreferenceSerializer {
        string Serialize<T>(in T value);
        T Deserialize<T>(string value, [CanBeNull] in T currentValue);
    }
}
