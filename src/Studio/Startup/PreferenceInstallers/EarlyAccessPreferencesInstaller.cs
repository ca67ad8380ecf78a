/*
 * Binds the early access preference object into the Zenject container and eagerly creates a
 * PreferenceManager for EarlyAccessPreferencesData. The manager is given a migrator for the older
 * "EarlyAccessConfig" entry, split on commas. Of the two converters, the first discards its piece
 * and the second sets the feedback banner flag from the opposite of the stored bool.
 */
using System.Collections.Generic;
using Studio.Application.Preferences;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Studio.PreferencesFramework.Migration;
using Zenject;

namespace Studio.Startup.PreferenceInstallers
{
    public class EarlyAccessPreferencesInstaller : Installer<IEarlyAccessPreferences, EarlyAccessPreferencesInstaller>
    {
        private readonly IEarlyAccessPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;
        
        /// <summary>
        /// Name of the older stored entry handed to the migrator.
        /// </summary>
        private readonly string k_EarlyAccessPreferencesOldKey = "EarlyAccessConfig";
    
        public EarlyAccessPreferencesInstaller(IEarlyAccessPreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }
        
        public override void InstallBindings()
        {
            // The instance binding is added only when the interface has no binding yet.
            if (!Container.HasBinding<IEarlyAccessPreferences>())
            {
                Container
                    .BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }
            
            // IgnoreMigrator writes nothing but still occupies the first place in the list, so the
            // bool converter stays second. The stored flag is inverted: a parsed true stores
            // ShowFeedbackBanner = false, and a parsed false stores true.
            var migrators = new List<IStringValueMigrator<EarlyAccessPreferencesData>>
            {
                IgnoreMigrator<EarlyAccessPreferencesData>.Instance,
                new StringToBoolMigrator<EarlyAccessPreferencesData>((ref EarlyAccessPreferencesData data, bool value) => data.ShowFeedbackBanner = !value),
            };
            
            IPreferenceMigrator<EarlyAccessPreferencesData> migrator = new SeparatedValuePreferenceMigrator<EarlyAccessPreferencesData>(",", k_EarlyAccessPreferencesOldKey, migrators, _preferenceReader);
            // Eager manager built with the preference object and the migrator as explicit
            // constructor arguments.
            Container
                .BindInterfacesTo<PreferenceManager<EarlyAccessPreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject, migrator)
                .NonLazy();
        }
    }
}
