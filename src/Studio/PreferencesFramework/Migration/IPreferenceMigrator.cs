namespace Studio.PreferencesFramework.Migration
{
    /// <summary>
    /// Interface for classes doing the conversion of one type of data to another T
    /// Can be used when upgrading an app to change the format of stored user preferences
    /// </summary>
    /// <typeparam name="T"> Data type of the preference data </typeparam>
    public interface IPreferenceMigrator<T>
    {
        /// <summary>
        /// Performs the data migration
        /// </summary>
        /// <param name="data"> Data that may have used the old key </param>
        /// <param name="migratedData"> The same data (if false returned) or the migrated data</param>
        /// <returns> true if the data was migrated/changed </returns>
        bool TryMigrate(in T data, out T migratedData);
    }
}
