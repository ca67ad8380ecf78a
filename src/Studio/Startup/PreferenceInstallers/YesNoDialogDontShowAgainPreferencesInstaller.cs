/*
 * Binds the supplied yes/no dialog "don't show again" preferences object and a NonLazy
 * PreferenceManager for its data type. The object is bound to its interfaces and to itself only if
 * IYesNoDialogDontShowAgainPreferences is not already bound.
 */
using Studio.Application.Preferences;
using Studio.DataModel.Preferences.Data;
using Studio.Startup.Utility;
using Zenject;

namespace Studio.Startup.PreferenceInstallers
{
    public class YesNoDialogDontShowAgainPreferencesInstaller : Installer<YesNoDialogDontShowAgainPreferences, YesNoDialogDontShowAgainPreferencesInstaller>
    {
        private YesNoDialogDontShowAgainPreferences _preferences;
        
        public YesNoDialogDontShowAgainPreferencesInstaller(YesNoDialogDontShowAgainPreferences preferences)
        {
            _preferences = preferences;
        }
        
        public override void InstallBindings()
        {
            // When the interface is already bound, the ?. skips both FromInstance and AsSingle,
            // and the supplied instance is not registered.
            Container
                .BindInterfacesAndSelfToIfNotBound<IYesNoDialogDontShowAgainPreferences, YesNoDialogDontShowAgainPreferences>()
                ?.FromInstance(_preferences)
                .AsSingle();
            
            // NonLazy makes the container create the manager at startup rather than on first
            // resolve.
            Container
                .BindInterfacesTo<Studio.PreferencesFramework.PreferenceManager<YesNoDialogDontShowAgainPreferencesData>>()
                ?.AsSingle()
                .NonLazy();
        }
    }
}
