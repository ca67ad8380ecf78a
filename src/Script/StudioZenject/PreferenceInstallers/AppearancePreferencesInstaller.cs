/*
 * Registers the appearance preference object with the container and adds a PreferenceManager for
 * AppearancePreferencesData that is created when the container starts. The manager also gets a
 * migrator for values stored under the "Appearance" key. The preference object is this installer's
 * single argument, and the reader is resolved from the container. The migrator is built from seven
 * typed converters, each of which writes one field.
 */
using System.Collections.Generic;
using Script.Preference;
using Script.Preference.Framework;
using Script.Preference.Framework.Migration;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class AppearancePreferencesInstaller : Zenject.Installer<Script.Preference.IAppearancePreferences, AppearancePreferencesInstaller>
    {
        private readonly Script.Preference.IAppearancePreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;
        private const string k_AppearanceOldKey = "Appearance";

        public AppearancePreferencesInstaller(Script.Preference.IAppearancePreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            // The object is bound only when the container has no IAppearancePreferences binding
            // yet, so an existing binding is kept. BindInterfacesTo on the runtime type maps every
            // interface that type implements to this one instance.
            if (!Container.HasBinding<Script.Preference.IAppearancePreferences>())
            {
                Container
                    .BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }
            
            // The entries are handed to the migrator in this fixed order, together with the ","
            // separator. Each entry turns a string into one typed value and assigns it through a
            // ref setter, so the write reaches the caller's data variable.
            var migrators = new List<IStringValueMigrator<AppearancePreferencesData>>
            {
                new StringToColorMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, UnityEngine.Color value) => data.BackGroundColor = value),
                new StringToBoolMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, bool value) => data.OutlineEdge = value),
                new StringToIntMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, int value) => data.RenderingQuality = value),
                new StringToBoolMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, bool value) => data.DuplexGround = value),
                new StringToBoolMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, bool value) => data.UseMaxFrameRate60 = value),
                new StringToBoolMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, bool value) => data.ShowOriginIndicator = value),
                new StringToBoolMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, bool value) => data.UseLargeGizmo = value)
            };
            
            IPreferenceMigrator<AppearancePreferencesData> preferenceMigrator = new SeparatedValuePreferenceMigrator<AppearancePreferencesData>(",", k_AppearanceOldKey, migrators, _preferenceReader);
            
            // NonLazy makes Zenject construct the manager when the container starts rather than on
            // first request. WithArguments supplies the preference object and the migrator as
            // constructor arguments.
            Container.BindInterfacesTo<PreferenceManager<AppearancePreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject, preferenceMigrator)
                .NonLazy();
        }
    }
}
