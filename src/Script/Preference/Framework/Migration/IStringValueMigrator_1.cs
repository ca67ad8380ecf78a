/*
 * Applies a string value to preference data passed by ref; the delegate type likewise sets a typed
 * value into data by ref.
 */
namespace Script.Preference.Framework.Migration
{
    public delegate void SetValueDelegate<TData, in TValue>(ref TData data, TValue value);

    public interface IStringValueMigrator<TData>
    {
        bool Migrate(ref TData data, string stringValue);
    }
}
