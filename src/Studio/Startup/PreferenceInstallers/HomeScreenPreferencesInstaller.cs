/*
 * Registers the home screen preference object and a HomeScreenPreferenceManager for it. The
 * object's interfaces are bound only when no IHomeScreenPreferences binding exists yet, and then a
 * non-lazy manager given that same object is bound in every case.
 */
namespace Studio.Startup.PreferenceInstallers
{
    using Application.Preferences;
    using Script.Preference;
    using PreferencesFramework;
    using Zenject;

    public class HomeScreenPreferencesInstaller : Installer<IHomeScreenPreferences, HomeScreenPreferencesInstaller>
    {
        private readonly IHomeScreenPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;

        public HomeScreenPreferencesInstaller(IHomeScreenPreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            // An existing binding is kept as it is, but the manager below is still handed this
            // installer's object, which can differ from the one already bound.
            if (!Container.HasBinding<IHomeScreenPreferences>())
            {
                Container.BindInterfacesTo(_preferenceObject.GetType())
                         .FromInstance(_preferenceObject)
                         .AsSingle();
            }

            Container.BindInterfacesTo<HomeScreenPreferenceManager>()
                     .AsSingle()
                     .WithArguments(_preferenceObject)
                     .NonLazy();
        }
    }
}
