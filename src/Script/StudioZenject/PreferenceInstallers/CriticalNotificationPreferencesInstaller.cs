/*
 * Binds the critical notification preference object, unless one is already bound, and adds a
 * PreferenceManager for its data that is created at container start. Unlike the migrating
 * installers, this one gives the manager only the preference object and no migrator.
 */
using Script.Preference;
using Script.Preference.Framework;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class CriticalNotificationPreferencesInstaller : Zenject.Installer<Script.Preference.ICriticalNotificationPreferences, CriticalNotificationPreferencesInstaller>
    {
        private readonly Script.Preference.ICriticalNotificationPreferences _preferenceObject;

        public CriticalNotificationPreferencesInstaller(Script.Preference.ICriticalNotificationPreferences preferenceObject)
        {
            _preferenceObject = preferenceObject;
        }
        
        public override void InstallBindings()
        {
            // The guard keeps any earlier ICriticalNotificationPreferences binding instead of
            // adding a second binding for the same interface.
            if (!Container.HasBinding<Script.Preference.ICriticalNotificationPreferences>())
            {
                Container
                    .BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }
            
            Container.BindInterfacesTo<PreferenceManager<CriticalNotificationPreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject)
                .NonLazy();
        }
    }
}
