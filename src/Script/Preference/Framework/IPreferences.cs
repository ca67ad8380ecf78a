/*
 * Holds one preference data object together with its default and a string key.
 */
namespace Script.Preference.Framework
{
    public interface IPreferences<T>
    {
        T Data { get; set; }
        T DefaultData { get; }
        string Key { get; }
    }
}
