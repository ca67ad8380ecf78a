/*
 * Binds the base plate preference object into the Zenject container and starts a PreferenceManager
 * for BasePlatePreferencesData at container start. The manager receives a migrator that splits the
 * older "BasePlate" entry on commas. Four converters then fill auto-sizing, the two manual stud
 * sizes and the hidden flag. The preference object comes from the Install caller, and the reader
 * is resolved from the container.
 */
using System.Collections.Generic;
using Studio.Application.Preferences;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework.Migration;
using Studio.PreferencesFramework;
using Zenject;

namespace Studio.Startup.PreferenceInstallers
{
    public class BasePlatePreferencesInstaller : Installer<IBasePlatePreferences, BasePlatePreferencesInstaller>
    {
        private readonly IBasePlatePreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;
        
        /// <summary>
        /// Stored entry name the migrator looks up for old data; only the migrator uses it.
        /// </summary>
        private const string k_BasePlateOldKey = "BasePlate";
    
        public BasePlatePreferencesInstaller(IBasePlatePreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }
        
        public override void InstallBindings()
        {
            // Keeps an existing binding for the interface and only adds the instance binding when
            // none exists, avoiding a duplicate registration.
            if (!Container.HasBinding<IBasePlatePreferences>())
            {
                Container
                    .BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }
            
            // Two bool and two int converters, each writing one field by ref; X is listed before
            // Z, and swapping them would swap the migrated sizes if pieces are taken in order.
            var migrators = new List<IStringValueMigrator<BasePlatePreferencesData>>
            {    
                new StringToBoolMigrator<BasePlatePreferencesData>((ref BasePlatePreferencesData data, bool value) => data.IsAutoSized = value),
                new StringToIntMigrator<BasePlatePreferencesData>((ref BasePlatePreferencesData data, int value) => data.ManualStudSizeX = value),
                new StringToIntMigrator<BasePlatePreferencesData>((ref BasePlatePreferencesData data, int value) => data.ManualStudSizeZ = value),
                new StringToBoolMigrator<BasePlatePreferencesData>((ref BasePlatePreferencesData data, bool value) => data.IsHidden = value),
            };
            
            IPreferenceMigrator<BasePlatePreferencesData> migrator = new SeparatedValuePreferenceMigrator<BasePlatePreferencesData>(",", k_BasePlateOldKey, migrators, _preferenceReader);
            // The manager is exposed only through its interfaces and created eagerly, with the
            // object and migrator passed explicitly.
            Container
                .BindInterfacesTo<PreferenceManager<BasePlatePreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject, migrator)
                .NonLazy();
        }
    }
}
