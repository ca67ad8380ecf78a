/*
 * Registers the reference-image preference object and a non-lazy PreferenceManager for
 * ReferenceImagePreferencesData that receives it as a constructor argument, with no migrator.
 */
using Studio.Application.Preferences;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Studio.Startup.Utility;
using Zenject;

namespace Studio.Startup.PreferenceInstallers
{
    public class ReferenceImagePreferencesInstaller : Installer<IReferenceImagePreferences, ReferenceImagePreferencesInstaller>
    {
        private readonly IReferenceImagePreferences _preferenceObject;

        public ReferenceImagePreferencesInstaller(IReferenceImagePreferences preferenceObject)
        {
            _preferenceObject = preferenceObject;
        }

        public override void InstallBindings()
        {
            // When the helper returns null, the null-conditional skips FromInstance and AsSingle,
            // leaving any existing binding in place, while the manager below still gets
            // _preferenceObject directly.
            Container
                .BindInterfacesToIfNotBound<IReferenceImagePreferences, ReferenceImagePreferences>()?
                .FromInstance(_preferenceObject)
                .AsSingle();

            Container
                .BindInterfacesTo<PreferenceManager<ReferenceImagePreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject)
                .NonLazy();
        }
    }
}
