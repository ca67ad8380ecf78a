namespace Studio.PreferencesFramework
{
    /// <summary>
    /// Loads and saves one group of preferences.
    /// </summary>
    public interface IPreferenceManager
    {
        /// <summary>
        /// Loads the preferences.
        /// </summary>
        void Load();
        /// <summary>
        /// Saves the preferences.
        /// </summary>
        void Save();
    }
}
