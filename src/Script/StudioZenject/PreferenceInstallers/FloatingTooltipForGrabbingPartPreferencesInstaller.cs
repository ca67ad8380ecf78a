/*
 * Binds the floating tooltip preference object and a PreferenceManager for
 * FloatingTooltipForGrabbingPartPreferencesData, created at container start. No migrator is
 * created, so the manager gets the preference object alone.
 */
using Script.Preference;
using Script.Preference.Framework;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class FloatingTooltipForGrabbingPartPreferencesInstaller : Zenject.Installer<Script.Preference.IFloatingTooltipForGrabbingPartPreferences, FloatingTooltipForGrabbingPartPreferencesInstaller>
    {
        private readonly Script.Preference.IFloatingTooltipForGrabbingPartPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;
        
        public FloatingTooltipForGrabbingPartPreferencesInstaller(Script.Preference.IFloatingTooltipForGrabbingPartPreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }
        
        public override void InstallBindings()
        {
            // An existing IFloatingTooltipForGrabbingPartPreferences binding wins. Otherwise, each
            // interface of the object's runtime type is mapped to this one instance.
            if (!Container.HasBinding<Script.Preference.IFloatingTooltipForGrabbingPartPreferences>())
            {
                Container
                    .BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }
            
            // NonLazy forces construction when the container is initialized, so the manager exists
            // even if nothing requests it.
            Container.BindInterfacesTo<PreferenceManager<FloatingTooltipForGrabbingPartPreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject)
                .NonLazy();
        }
    }
}
