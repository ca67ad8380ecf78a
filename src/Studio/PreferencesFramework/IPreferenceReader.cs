namespace Studio.PreferencesFramework
{
    /// <summary>
    /// Reads serialized preferences from storage.
    /// </summary>
    public interface IPreferenceReader
    {
        /// <summary>
        /// Returns the serialized preferences based on the given key
        /// </summary>
        /// <param name="key">Key for preferences</param>
        /// <returns></returns>
        public string Read(string key);
    }
}
