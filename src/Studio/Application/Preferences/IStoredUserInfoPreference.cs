/*
 * Holds the stored user's id string as a preference.
 */
using Studio.PreferencesFramework;

namespace Studio.Application.Preferences
{
    public interface IStoredUserInfoPreference
    {
        IPreference<string> Id { get; }
    }
}
