/*
 * Holds the analytics opt-in choice, whether the opt-in dialog has been shown, and whether data
 * was tracked before.
 */
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;

namespace Studio.Application.Preferences
{
    public interface IUnityAnalyticsPreferences : IPreferences<UnityAnalyticsPreferencesData>
    {
        IPreference<bool> IsOptedIn { get; }
        IPreference<bool> HasDisplayedOptInDialog { get; }
        IPreference<bool> HasPreviouslyTrackedData { get; }
    }
}
