/*
 * Registers the LEGO set search preference object and a non-lazy PreferenceManager for
 * LEGOSetSearchPreferencesData. The object's interfaces are bound only when no
 * ILEGOSetSearchPreferences binding exists, while the manager is bound in every case and given the
 * object passed to this installer.
 */
namespace Studio.Startup.PreferenceInstallers
{
    using Application.Preferences;
    using DataModel.Preferences.Data;
    using PreferencesFramework;
    using Zenject;

    public class LEGOSetSearchPreferencesInstaller : Installer<ILEGOSetSearchPreferences, LEGOSetSearchPreferencesInstaller>
    {
        private readonly ILEGOSetSearchPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;

        public LEGOSetSearchPreferencesInstaller(ILEGOSetSearchPreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            if (!Container.HasBinding<ILEGOSetSearchPreferences>())
            {
                Container.BindInterfacesTo(_preferenceObject.GetType())
                         .FromInstance(_preferenceObject)
                         .AsSingle();
            }

            // NonLazy builds the manager when the container is built rather than on first request.
            Container.BindInterfacesTo<PreferenceManager<LEGOSetSearchPreferencesData>>()
                     .AsSingle()
                     .WithArguments(_preferenceObject)
                     .NonLazy();
        }
    }
}
