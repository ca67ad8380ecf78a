namespace Studio.PreferencesFramework
{
    /// <summary>
    /// Abstract Concept for a user preference
    /// </summary>
    public interface IPreferences<T>
    {
        /// <summary>
        /// Current preferences data
        /// </summary>
        T Data { get; set; }
        
        /// <summary>
        /// Default data
        /// </summary>
        T DefaultData { get; }
        
        /// <summary>
        /// PlayerPrefs key
        /// </summary>
        string Key { get; }
    }
}
