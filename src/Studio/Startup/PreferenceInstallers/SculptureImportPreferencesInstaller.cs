/*
 * Registers the sculpture-import preference object and creates a non-lazy PreferenceManager for
 * SculptureImportPreferencesData that receives both that object and a migrator for an older
 * comma-separated setting. The migrator combines the older key, the IPreferenceReader resolved
 * from the container and eighteen converters, four turning strings into ints and fourteen into
 * bools, each writing one field of the data struct through a ref lambda. The installer parameter
 * supplies only the preference object, so the reader must already be bound in the container before
 * this installer is installed.
 */
using System.Collections.Generic;
using Studio.Application.Preferences;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Studio.PreferencesFramework.Migration;
using Zenject;

namespace Studio.Startup.PreferenceInstallers
{
    public class SculptureImportPreferencesInstaller : Installer<ISculptureImportPreferences, SculptureImportPreferencesInstaller>
    {
        private readonly ISculptureImportPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;
        
        /// <summary>
        /// Older key handed with _preferenceReader to the separated-value migrator as the source of
        /// the values it converts.
        /// </summary>
        private const string k_Import3DModelConfigOldKey = "Import3DModelConfig";

        public SculptureImportPreferencesInstaller(ISculptureImportPreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            // An existing binding for the interface wins, but the manager still receives
            // _preferenceObject explicitly, so both may refer to different objects if another one
            // was bound first.
            if (!Container.HasBinding<ISculptureImportPreferences>())
            {
                // All interfaces of the runtime type are bound to this single instance, not just
                // ISculptureImportPreferences.
                Container
                    .BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }

            // No entry names its field, so the sequence here is the only link between a converted
            // value and ResultSize, SkinThickness, BaseThickness, FillColorsForLayers,
            // UpDirection, MergeBricks, the ten brick-size flags, GenerateSteps and
            // GenerateSubModel; inserting or swapping an entry shifts every later assignment, and
            // each entry's int or bool converter must match the field it writes.
            List<IStringValueMigrator<SculptureImportPreferencesData>> valueMigrators = new()
            {
                new StringToIntMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, int value) => { data.ResultSize = value; }),
                new StringToIntMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, int value) => { data.SkinThickness = value; }),
                new StringToIntMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, int value) => { data.BaseThickness = value; }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, bool value) => { data.FillColorsForLayers = value; }),
                new StringToIntMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, int value) => { data.UpDirection = value; }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, bool value) => { data.MergeBricks = value; }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, bool value) => { data.Use1x2 = value; }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, bool value) => { data.Use1x3 = value; }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, bool value) => { data.Use1x4 = value; }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, bool value) => { data.Use1x6 = value; }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, bool value) => { data.Use1x8 = value; }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, bool value) => { data.Use2x2 = value; }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, bool value) => { data.Use2x3 = value; }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, bool value) => { data.Use2x4 = value; }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, bool value) => { data.Use2x6 = value; }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, bool value) => { data.Use2x8 = value; }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, bool value) => { data.GenerateSteps = value; }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data, bool value) => { data.GenerateSubModel = value; })
            };

            IPreferenceMigrator<SculptureImportPreferencesData> preferenceMigrator = new SeparatedValuePreferenceMigrator<SculptureImportPreferencesData>(",", k_Import3DModelConfigOldKey, valueMigrators, _preferenceReader);

            // NonLazy makes Zenject build the manager when the container starts rather than on
            // first request, so anything its constructor does with the preference object and
            // migrator runs during startup.
            Container
                .BindInterfacesTo<PreferenceManager<SculptureImportPreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject, preferenceMigrator)
                .NonLazy();
        }
    }
}
