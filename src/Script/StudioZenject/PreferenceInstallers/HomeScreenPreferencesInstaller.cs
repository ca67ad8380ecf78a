/*
 * Binds the home screen preference object unless IHomeScreenPreferences is already bound. Then
 * registers a HomeScreenPreferenceManager, rather than the generic PreferenceManager, created at
 * container start with the preference object as a constructor argument.
 */
using Script.Preference;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class HomeScreenPreferencesInstaller : Zenject.Installer<Script.Preference.IHomeScreenPreferences, HomeScreenPreferencesInstaller>
    {
        private readonly Script.Preference.IHomeScreenPreferences _preferenceObject;
        private readonly Script.Preference.Framework.IPreferenceReader _preferenceReader;
        public HomeScreenPreferencesInstaller(Script.Preference.IHomeScreenPreferences preferenceObject, Script.Preference.Framework.IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            // Every interface of the object's runtime type resolves to the same instance as a
            // single shared binding.
            if (!Container.HasBinding<Script.Preference.IHomeScreenPreferences>())
            {
                Container
                    .BindInterfacesTo(_preferenceObject.GetType())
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
