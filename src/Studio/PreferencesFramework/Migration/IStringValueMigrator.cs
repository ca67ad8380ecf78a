namespace Studio.PreferencesFramework.Migration
{
    /// <summary>
    /// Interface used for marking simple migrators that take a string value, convert it, and set the state value
    /// </summary>
    public interface IStringValueMigrator<TData>
    {
        /// <summary>
        /// Applies one legacy field to the data; returns false if the string could not be
        /// converted.
        /// </summary>
        bool Migrate(ref TData data, string stringValue);
    }
    
    /// <summary>
    /// Callback that sets the value of the target data 
    /// </summary>
    public delegate void SetValueDelegate<TData, in TValue>(ref TData data, TValue value);
}
