using JetBrains.Annotations;

namespace Studio.PreferencesFramework
{
    /// <summary>
    /// Converts preference data to and from stored text.
    /// </summary>
    public interface IPreferenceSerializer
    {
        /// <summary>
        /// Serializes a preference value.
        /// </summary>
        string Serialize<T>(in T value);
        /// <summary>
        /// Deserializes serialized preferences.
        /// </summary>
        T Deserialize<T>(string value, [CanBeNull] in T currentValue);
    }
}
