/*
 * Registers the early access preference object and a PreferenceManager created at container start.
 * The manager gets a migrator that reads values stored under the "EarlyAccessConfig" key.
 * ShowFeedbackBanner is the only field that receives a migrated value.
 */
using System.Collections.Generic;
using Script.Preference;
using Script.Preference.Framework;
using Script.Preference.Framework.Migration;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class EarlyAccessPreferencesInstaller : Zenject.Installer<Script.Preference.IEarlyAccessPreferences, EarlyAccessPreferencesInstaller>
    {
        private readonly Script.Preference.IEarlyAccessPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;
        private readonly string k_EarlyAccessPreferencesOldKey = "EarlyAccessConfig";
        
        public EarlyAccessPreferencesInstaller(Script.Preference.IEarlyAccessPreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            // This step is skipped when IEarlyAccessPreferences is already bound, so the existing
            // binding stays in place.
            if (!Container.HasBinding<IEarlyAccessPreferences>())
            {
                Container
                    .BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }
            
            // The first entry is the shared IgnoreMigrator instance, which holds a place in the
            // list without setting any field. The second entry inverts its parsed bool: a value
            // read as true sets ShowFeedbackBanner to false, and false sets it to true.
            var migrators = new List<IStringValueMigrator<EarlyAccessPreferencesData>>
            {
                IgnoreMigrator<EarlyAccessPreferencesData>.Instance,
                new StringToBoolMigrator<EarlyAccessPreferencesData>((ref EarlyAccessPreferencesData data, bool value) => data.ShowFeedbackBanner = !value),
            };
            
            IPreferenceMigrator<EarlyAccessPreferencesData> preferenceMigrator = new SeparatedValuePreferenceMigrator<EarlyAccessPreferencesData>(",", k_EarlyAccessPreferencesOldKey, migrators, _preferenceReader);
            
            // The manager is constructed with both the preference object and the migrator.
            Container.BindInterfacesTo<PreferenceManager<EarlyAccessPreferencesData>>()
                    .AsSingle()
                    .WithArguments(_preferenceObject, preferenceMigrator)
                    .NonLazy();
        }
    }
}
