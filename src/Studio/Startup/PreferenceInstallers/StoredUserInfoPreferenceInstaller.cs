/*
 * Registers the stored-user-info preference object and a non-lazy PreferenceManager for
 * StoredUserInfoPreferenceData that receives it as a constructor argument, with no migrator.
 */
using Studio.Application.Preferences;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Studio.Startup.Utility;
using Zenject;

namespace Studio.Startup.PreferenceInstallers
{
    public class StoredUserInfoPreferenceInstaller : Installer<IStoredUserInfoPreference, StoredUserInfoPreferenceInstaller>
    {
        private readonly IStoredUserInfoPreference _preferenceObject;

        public StoredUserInfoPreferenceInstaller(IStoredUserInfoPreference preferenceObject)
        {
            _preferenceObject = preferenceObject;
        }

        public override void InstallBindings()
        {
            // A null result from the helper skips FromInstance and AsSingle through the
            // null-conditional, keeping any earlier binding, while the manager below still gets
            // _preferenceObject directly.
            Container
                .BindInterfacesToIfNotBound<IStoredUserInfoPreference, StoredUserInfoPreference>()?
                .FromInstance(_preferenceObject)
                .AsSingle();

            Container
                .BindInterfacesTo<PreferenceManager<StoredUserInfoPreferenceData>>()
                .AsSingle()
                .WithArguments(_preferenceObject)
                .NonLazy();
        }
    }
}
