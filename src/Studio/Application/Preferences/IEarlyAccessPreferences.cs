/*
 * Holds the early-access setting for whether the feedback banner is shown.
 */
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;

namespace Studio.Application.Preferences
{
    public interface IEarlyAccessPreferences : IPreferences<EarlyAccessPreferencesData>
    {
        IPreference<bool> ShowFeedbackBanner { get; }
    }
}
