/*
 * Binds the grabbing-part tooltip preference object into the Zenject container and eagerly creates
 * a PreferenceManager for FloatingTooltipForGrabbingPartPreferencesData. The instance binding is
 * added only when the interface is not yet bound. The manager then receives the preference object
 * as its only explicit argument, and no migrator is built here.
 */
using Studio.Application.Preferences;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Studio.PreferencesFramework.Migration;
using Zenject;

namespace Studio.Startup.PreferenceInstallers
{
    public class FloatingTooltipForGrabbingPartPreferencesInstaller : Installer<IFloatingTooltipForGrabbingPartPreferences, FloatingTooltipForGrabbingPartPreferencesInstaller>
    {
        private readonly IFloatingTooltipForGrabbingPartPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;
    
        public FloatingTooltipForGrabbingPartPreferencesInstaller(IFloatingTooltipForGrabbingPartPreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }
        
        public override void InstallBindings()
        {
            // Skips the instance binding if the interface already has one, so it is not registered
            // twice.
            if (!Container.HasBinding<IFloatingTooltipForGrabbingPartPreferences>())
            {
                Container
                    .BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }
            
            // Created at container start rather than on demand, and exposed through its
            // interfaces; the preference object is supplied explicitly.
            Container
                .BindInterfacesTo<PreferenceManager<FloatingTooltipForGrabbingPartPreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject)
                .NonLazy();
        }
    }
}
