/*
 * Installs the analytics preference object supplied by the caller together with a
 * PreferenceManager for UnityAnalyticsPreferencesData. The object is bound to its interfaces only
 * if IUnityAnalyticsPreferences has no binding yet. The manager is bound in either case and always
 * receives this same supplied object.
 */
using Studio.Application.Preferences;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Zenject;
using PreferenceManager = Studio.PreferencesFramework.PreferenceManager<Studio.DataModel.Preferences.Data.UnityAnalyticsPreferencesData>;

namespace Studio.Startup.PreferenceInstallers
{
    public class UnityAnalyticsPreferencesInstaller : Installer<IUnityAnalyticsPreferences, UnityAnalyticsPreferencesInstaller>
    {
        private readonly IUnityAnalyticsPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;
        public UnityAnalyticsPreferencesInstaller(IUnityAnalyticsPreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            if (!Container.HasBinding<IUnityAnalyticsPreferences>())
            {
                // Binding by the runtime type exposes every interface of the concrete object, not
                // only IUnityAnalyticsPreferences.
                Container
                    .BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }

            // WithArguments passes the supplied object even when an existing
            // IUnityAnalyticsPreferences binding was kept above, so the manager may hold a
            // different instance from the one other consumers resolve.
            Container
                .BindInterfacesTo<PreferenceManager>()
                .AsSingle()
                .WithArguments(_preferenceObject)
                .NonLazy();
        }
    }
}
