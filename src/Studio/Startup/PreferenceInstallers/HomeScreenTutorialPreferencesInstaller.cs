/*
 * Registers the tutorial banner preference object and a non-lazy PreferenceManager for
 * TutorialBannerPreferencesData with a migrator for a legacy comma-separated setting. The object's
 * interfaces are bound only if no ITutorialBannerPreferences binding exists. The migrator list is
 * then built and passed, with the preference object, to the manager.
 */
namespace Studio.Startup.PreferenceInstallers
{
    using System.Collections.Generic;
    using Application.Preferences;
    using DataModel.Preferences.Data;
    using PreferencesFramework;
    using PreferencesFramework.Migration;
    using Zenject;

    public class HomeScreenTutorialPreferencesInstaller : Installer<ITutorialBannerPreferences, HomeScreenTutorialPreferencesInstaller>
    {
        private readonly ITutorialBannerPreferences _bannerPreferenceObject;
        private readonly IPreferenceReader _preferenceReader;
        /// <summary>
        /// Name of the legacy stored value that the migrator reads through the preference reader.
        /// </summary>
        private string k_PrefKeyOldConfig = "BelleMexConfig";

        public HomeScreenTutorialPreferencesInstaller(ITutorialBannerPreferences bannerPreferenceObject, IPreferenceReader preferenceReader)
        {
            _bannerPreferenceObject = bannerPreferenceObject;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            if (!Container.HasBinding<ITutorialBannerPreferences>())
            {
                Container.BindInterfacesTo(_bannerPreferenceObject.GetType())
                         .FromInstance(_bannerPreferenceObject)
                         .AsSingle();
            }

            var migratorList = new List<IStringValueMigrator<TutorialBannerPreferencesData>>();

            // Entries follow the order of the separated fields. The eight IgnoreMigrator entries
            // fill the first eight positions, so the bool migrator lines up with the ninth field,
            // index 8. Adding or removing an ignore entry shifts which field sets ShowBanner.
            migratorList.Add(IgnoreMigrator<TutorialBannerPreferencesData>.Instance);
            migratorList.Add(IgnoreMigrator<TutorialBannerPreferencesData>.Instance);
            migratorList.Add(IgnoreMigrator<TutorialBannerPreferencesData>.Instance);
            migratorList.Add(IgnoreMigrator<TutorialBannerPreferencesData>.Instance);
            migratorList.Add(IgnoreMigrator<TutorialBannerPreferencesData>.Instance);
            migratorList.Add(IgnoreMigrator<TutorialBannerPreferencesData>.Instance);
            migratorList.Add(IgnoreMigrator<TutorialBannerPreferencesData>.Instance);
            migratorList.Add(IgnoreMigrator<TutorialBannerPreferencesData>.Instance);
            // The parsed bool is written into the data through the ref parameter.
            migratorList.Add(new StringToBoolMigrator<TutorialBannerPreferencesData>((ref TutorialBannerPreferencesData data, bool value) => { data.ShowBanner = value; }));

            var migrator = new SeparatedValuePreferenceMigrator<TutorialBannerPreferencesData>(",", k_PrefKeyOldConfig, migratorList, _preferenceReader);

            Container.BindInterfacesTo<PreferenceManager<TutorialBannerPreferencesData>>().AsSingle().WithArguments(_bannerPreferenceObject, migrator).NonLazy();
        }
    }
}
