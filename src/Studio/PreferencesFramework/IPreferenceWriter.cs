namespace Studio.PreferencesFramework
{
    /// <summary>
    /// Writes serialized preferences to storage.
    /// </summary>
    public interface IPreferenceWriter
    {
        /// <summary>
        /// Writes the serialized preferences to the store with the given key
        /// </summary>
        /// <param name="key">Key to save to</param>
        /// <param name="contents">Data to save</param>
        public void Write(string key, string contents);
        /// <summary>
        /// Removes the stored value for the key.
        /// </summary>
        public void Delete(string key);
    }
}
