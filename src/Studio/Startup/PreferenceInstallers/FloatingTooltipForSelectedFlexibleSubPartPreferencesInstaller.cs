/*
 * Binds the flexible sub-part tooltip preference object into the Zenject container and eagerly
 * creates a PreferenceManager for FloatingTooltipForSelectedFlexibleSubPartPreferencesData. The
 * object's interfaces are bound to the given instance unless the interface is already bound. The
 * manager gets that object as its only explicit constructor argument, with no migration of older
 * stored values.
 */
using Studio.Application.Preferences;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Studio.PreferencesFramework.Migration;
using Zenject;

namespace Studio.Startup.PreferenceInstallers
{
    public class FloatingTooltipForSelectedFlexibleSubPartPreferencesInstaller : Installer<IFloatingTooltipForSelectedFlexibleSubPartPreferences, FloatingTooltipForSelectedFlexibleSubPartPreferencesInstaller>
    {
        private readonly IFloatingTooltipForSelectedFlexibleSubPartPreferences _preferenceObject;
    
        public FloatingTooltipForSelectedFlexibleSubPartPreferencesInstaller(IFloatingTooltipForSelectedFlexibleSubPartPreferences preferenceObject)
        {
            _preferenceObject = preferenceObject;
        }
        
        public override void InstallBindings()
        {
            // Leaves an existing binding alone so the interface is not bound twice.
            if (!Container.HasBinding<IFloatingTooltipForSelectedFlexibleSubPartPreferences>())
            {
                Container
                    .BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }
            
            // NonLazy creates the manager at container start; only the preference object is passed
            // through WithArguments.
            Container
                .BindInterfacesTo<PreferenceManager<FloatingTooltipForSelectedFlexibleSubPartPreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject)
                .NonLazy();
        }
    }
}
