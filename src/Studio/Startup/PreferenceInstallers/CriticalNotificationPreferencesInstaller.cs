/*
 * Binds the critical notification preference object into the Zenject container and eagerly creates
 * a PreferenceManager for CriticalNotificationPreferencesData. The instance binding is added only
 * if the interface is not yet bound. Unlike the installers that migrate old values, the manager
 * here receives just the preference object and no migrator.
 */
using Studio.Application.Preferences;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Zenject;

namespace Studio.Startup.PreferenceInstallers
{
    public class CriticalNotificationPreferencesInstaller : Installer<ICriticalNotificationPreferences, CriticalNotificationPreferencesInstaller>
    {
        private readonly ICriticalNotificationPreferences _preferenceObject;
    
        public CriticalNotificationPreferencesInstaller(ICriticalNotificationPreferences preferenceObject)
        {
            _preferenceObject = preferenceObject;
        }
        
        public override void InstallBindings()
        {
            // Prevents registering the interface twice when it already has a binding.
            if (!Container.HasBinding<ICriticalNotificationPreferences>())
            {
                Container
                    .BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }

            // Only the preference object is supplied as an extra argument; no migrator is built
            // for this data.
            Container
                .BindInterfacesTo<PreferenceManager<CriticalNotificationPreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject)
                .NonLazy();
        }
    }
}
