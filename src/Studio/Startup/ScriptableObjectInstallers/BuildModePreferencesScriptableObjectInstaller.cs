/*
 * Registers the build-mode preference objects and their managers in the Zenject container. Each
 * serialized asset is cast to the interface its installer expects and handed to a matching static
 * installer. A nested gallery-preferences installer is injected and then run on the same
 * container. Two preference sets are created in code, each only when the container has no binding
 * for it yet. Each of those sets is shared by its interface binding and its preference manager.
 */
using Beltarel.Core;
using Studio.Application.Preferences;
using Studio.PreferencesFramework;
using Studio.Startup.PreferenceInstallers;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace Studio.Startup.ScriptableObjectInstallers
{
    [CreateAssetMenu(fileName = "BuildModePreferencesScriptableObjectInstaller" , menuName = "Installers/BuildModePreferencesScriptableObjectInstaller")]
    public class BuildModePreferencesScriptableObjectInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// These slots are typed as ScriptableObject, so the interface check happens at the casts
        /// in InstallBindings. An asset that does not implement the interface throws
        /// InvalidCastException there, and an empty slot passes null.
        /// </summary>
        [SerializeField]
        [Expandable(false, "/Data/Preferences", true, false, typeof(IReferenceImagePreferences))]
        private ScriptableObject _referenceImagePreferences;

        [SerializeField]
        [Expandable(false, "/Data/Preferences", true, false, typeof(ISculptureImportPreferences))]
        private ScriptableObject _sculptureImportPreferences;

        [SerializeField]
        [Expandable(false, "/Data/Preferences", true, false, typeof(IBasePlatePreferences))]
        private ScriptableObject _basePlatePreferences;

        [SerializeField]
        [Expandable(false, "/Data/Preferences", true, false, typeof(IEarlyAccessPreferences))]
        private ScriptableObject _earlyAccessPreferences;

        [SerializeField]
        [Expandable(false, "/Data/Preferences", true, false, typeof(ITutorialBannerPreferences))]
        private ScriptableObject _homeScreenTutorialBannerPreferences;

        [SerializeField]
        [Expandable(false, "/Data/Preferences", true, false, typeof(IModelExportPreferences))]
        private ScriptableObject _modelExportPreferences;

        [SerializeField]
        [Expandable(false, "/Data/Preferences", true, false, typeof(ITutorialState))]
        private ScriptableObject _tutorialConfiguration;

        [SerializeField]
        [Expandable(false, "/Data/Preferences", true, false, typeof(IRecentWidgetPreferences))]
        private ScriptableObject _recentWidgetPreferences;

        [SerializeField]
        [Expandable(false, "/Data/Installers", true, false)]
        private HomeScreenGalleryPreferencesScriptableObjectInstaller _homeScreenGalleryPreferencesInstaller;

        /// <summary>
        /// Unity also reads a value stored under the key named in FormerlySerializedAs, so assets
        /// saved with that key still fill this field.
        /// </summary>
        [FormerlySerializedAs("_legoSetSearchPreferences")]
        [SerializeField]
        [Expandable(false, "/Data/Preferences", true, false, typeof(ILEGOSetSearchPreferences))]
        private ScriptableObject _setSearchPreferences;

        public override void InstallBindings()
        {
            // Each explicit reference cast yields null for an empty slot, so a missing asset
            // reaches the installer as null rather than failing here.
            ReferenceImagePreferencesInstaller.Install(Container, (IReferenceImagePreferences)_referenceImagePreferences);
            SculptureImportPreferencesInstaller.Install(Container, (ISculptureImportPreferences)_sculptureImportPreferences);
            BasePlatePreferencesInstaller.Install(Container, (IBasePlatePreferences)_basePlatePreferences);
            EarlyAccessPreferencesInstaller.Install(Container, (IEarlyAccessPreferences)_earlyAccessPreferences);
            HomeScreenTutorialPreferencesInstaller.Install(Container, (ITutorialBannerPreferences)_homeScreenTutorialBannerPreferences);
            ModelExportPreferencesInstaller.Install(Container, (IModelExportPreferences)_modelExportPreferences);
            RecentWidgetPreferencesInstaller.Install(Container, (IRecentWidgetPreferences)_recentWidgetPreferences);
            TutorialConfigurationInstaller.Install(Container, (ITutorialState)_tutorialConfiguration);
            LEGOSetSearchPreferencesInstaller.Install(Container, (ILEGOSetSearchPreferences)_setSearchPreferences);

            // The nested installer gets its Container by injection, so Inject must run before
            // InstallBindings or its bindings would have no container to use.
            Container.Inject(_homeScreenGalleryPreferencesInstaller);
            _homeScreenGalleryPreferencesInstaller.InstallBindings();

            // Requires explicit binding in scenes where ADP is created - otherwise will cause problems
            if (!Container.HasBinding<IDismissedFeaturedItemPreferences>())
            {
                // One instance is bound to its interfaces and also passed to the manager through
                // WithArguments. Both therefore act on the same object. NonLazy builds the manager
                // when the container starts, not on first use.
                DismissedFeaturedItemPreferences dismissedSet = new DismissedFeaturedItemPreferences();
                Container.BindInterfacesTo<DismissedFeaturedItemPreferences>().FromInstance(dismissedSet).AsSingle();
                Container.BindInterfacesTo<PreferenceManager<string[]>>().AsSingle().WithArguments(dismissedSet).NonLazy();
            }

            // Requires explicit binding in scenes where PR is created - otherwise will cause problems
            if (!Container.HasBinding<ILEGOSetPartReplacementPreferences>())
            {
                // Same pattern as above: a single replacements object is shared between its
                // interface binding and a PreferenceManager over a string-to-string dictionary.
                LEGOSetPartReplacementPreferences replacements = new LEGOSetPartReplacementPreferences();
                Container.BindInterfacesTo<LEGOSetPartReplacementPreferences>().FromInstance(replacements).AsSingle();
                Container.BindInterfacesTo<PreferenceManager<System.Collections.Generic.Dictionary<string, string>>>().AsSingle().WithArguments(replacements).NonLazy();
            }
        }
    }
}
