/*
 * Registers the recent-widget preference object with the container and creates a non-lazy
 * PreferenceManager for RecentWidgetPreferencesData, giving it that object and a migrator built
 * from a comma separator, an older key and five per-field converters. Zenject passes the
 * preference object as the installer parameter and resolves the IPreferenceReader from the
 * container, so a reader binding must already exist when this installer runs.
 */
using System.Collections.Generic;
using Studio.Application.Preferences;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Studio.PreferencesFramework.Migration;
using Zenject;

namespace Studio.Startup.PreferenceInstallers
{
    public class RecentWidgetPreferencesInstaller : Installer<IRecentWidgetPreferences, RecentWidgetPreferencesInstaller>
    {
        private readonly IRecentWidgetPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;
        /// <summary>
        /// Key handed, together with _preferenceReader, to the separated-value migrator as its
        /// source.
        /// </summary>
        private const string k_OldPreferenceKey = "RecentWidgetConfig";

        public RecentWidgetPreferencesInstaller(IRecentWidgetPreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            // If the interface is already bound, that binding is kept, yet the manager below still
            // receives _preferenceObject directly through WithArguments.
            if (!Container.HasBinding<IRecentWidgetPreferences>())
            {
                // Binds every interface of the instance's runtime type, not only
                // IRecentWidgetPreferences, to this one shared instance.
                Container
                    .BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }

            // Entries carry no field names, so their order together with the comma separator is
            // all that ties each converted value to IsHidden, Width, Height, PosX or PosY.
            List<IStringValueMigrator<RecentWidgetPreferencesData>> valueMigrators = new()
            {
                new StringToBoolMigrator<RecentWidgetPreferencesData>((ref RecentWidgetPreferencesData data, bool value) => { data.IsHidden = value; }),
                new StringToIntMigrator<RecentWidgetPreferencesData>((ref RecentWidgetPreferencesData data, int value) => { data.Width = value; }),
                new StringToIntMigrator<RecentWidgetPreferencesData>((ref RecentWidgetPreferencesData data, int value) => { data.Height = value; }),
                new StringToIntMigrator<RecentWidgetPreferencesData>((ref RecentWidgetPreferencesData data, int value) => { data.PosX = value; }),
                new StringToIntMigrator<RecentWidgetPreferencesData>((ref RecentWidgetPreferencesData data, int value) => { data.PosY = value; })
            };
            
            SeparatedValuePreferenceMigrator<RecentWidgetPreferencesData> preferenceMigrator = new(",", k_OldPreferenceKey, valueMigrators, _preferenceReader);

            Container
                .BindInterfacesTo<PreferenceManager<RecentWidgetPreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject, preferenceMigrator)
                .NonLazy();
        }
    }
}
