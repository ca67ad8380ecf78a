/*
 * Registers the base plate preference object and a PreferenceManager for BasePlatePreferencesData,
 * created at container start. The manager also gets a migrator for values stored under the
 * "BasePlate" key. The migrator combines four typed converters: the auto-size flag, the two manual
 * stud sizes along X and Z, and the hidden flag.
 */
using System.Collections.Generic;
using Script.Preference;
using Script.Preference.Framework;
using Script.Preference.Framework.Migration;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class BasePlatePreferencesInstaller : Zenject.Installer<Script.Preference.IBasePlatePreferences, BasePlatePreferencesInstaller>
    {
        private readonly Script.Preference.IBasePlatePreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;
        private const string k_BasePlateOldKey = "BasePlate";
        
        public BasePlatePreferencesInstaller(Script.Preference.IBasePlatePreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            // Any existing IBasePlatePreferences binding is left alone. Otherwise, every interface
            // of the object's runtime type resolves to this instance.
            if (!Container.HasBinding<Script.Preference.IBasePlatePreferences>())
            {
                Container
                    .BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }
            
            // The list order is kept when it is passed with the "," separator: auto-size flag,
            // stud size X, stud size Z, hidden flag. The two int entries differ only in which axis
            // their setter assigns.
            var migrators = new List<IStringValueMigrator<BasePlatePreferencesData>>
            {
                new StringToBoolMigrator<BasePlatePreferencesData>((ref BasePlatePreferencesData data, bool value) => data.IsAutoSized = value),
                new StringToIntMigrator<BasePlatePreferencesData>((ref BasePlatePreferencesData data, int value) => data.ManualStudSizeX = value),
                new StringToIntMigrator<BasePlatePreferencesData>((ref BasePlatePreferencesData data, int value) => data.ManualStudSizeZ = value),
                new StringToBoolMigrator<BasePlatePreferencesData>((ref BasePlatePreferencesData data, bool value) => data.IsHidden = value)
            };
            
            IPreferenceMigrator<BasePlatePreferencesData> preferenceMigrator = new SeparatedValuePreferenceMigrator<BasePlatePreferencesData>(",", k_BasePlateOldKey, migrators, _preferenceReader);
            
            // AsSingle plus NonLazy produces one manager, created at container start, that
            // receives the preference object and the migrator as constructor arguments.
            Container.BindInterfacesTo<PreferenceManager<BasePlatePreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject, preferenceMigrator)
                .NonLazy();
        }
    }
}
