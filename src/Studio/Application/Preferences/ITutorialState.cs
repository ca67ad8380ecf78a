/*
 * Records whether the snail tutorial was completed, stored in TutorialConfigurationData.
 */
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;

namespace Studio.Application.Preferences
{
    public interface ITutorialState : IPreferences<TutorialConfigurationData>
    {
        IPreference<bool> CompletedSnailTutorial { get; }
    }
}
