/*
 * Tries to migrate preference data, returning whether it did and giving the result through out.
 */
namespace Script.Preference.Framework.Migration
{
    public interface IPreferenceMigrator<T>
    {
        bool TryMigrate(in T data, out T migratedData);
    }
}
