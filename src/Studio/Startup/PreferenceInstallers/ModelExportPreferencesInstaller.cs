/*
 * Registers the model export preference object and a non-lazy PreferenceManager for
 * ModelExportPreferencesData. The object's interfaces are bound only if no IModelExportPreferences
 * binding exists yet, and the manager then receives this installer's object through WithArguments.
 */
namespace Studio.Startup.PreferenceInstallers
{
    using Application.Preferences;
    using DataModel.Preferences.Data;
    using PreferencesFramework;
    using Zenject;

    public class ModelExportPreferencesInstaller : Installer<IModelExportPreferences, ModelExportPreferencesInstaller>
    {
        private readonly IModelExportPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;

        public ModelExportPreferencesInstaller(IModelExportPreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            // An existing binding is kept, but the manager below still gets this installer's
            // object, which may differ from the bound one.
            if (!Container.HasBinding<IModelExportPreferences>())
            {
                Container.BindInterfacesTo(_preferenceObject.GetType())
                         .FromInstance(_preferenceObject)
                         .AsSingle();
            }

            Container.BindInterfacesTo<PreferenceManager<ModelExportPreferencesData>>()
                     .AsSingle()
                     .WithArguments(_preferenceObject)
                     .NonLazy();
        }
    }
}
