/*
 * Holds whether the tutorial banner is shown, stored in TutorialBannerPreferencesData.
 */
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;

namespace Studio.Application.Preferences
{
    public interface ITutorialBannerPreferences : IPreferences<TutorialBannerPreferencesData>
    {
        IPreference<bool> ShowBanner { get; }
    }
}
