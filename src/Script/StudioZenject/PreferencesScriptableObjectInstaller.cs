/*
 * Sets up preference storage in three stages: a reader, writer and serializer first, then the
 * individual preference groups from assets assigned in the inspector, then the Preferences
 * service. The reader and writer default to one shared PlayerPrefs-backed object and the
 * serializer to JSON, each only where nothing is bound yet, so a container prepared earlier can
 * supply its own. Each preference asset is stored as a plain ScriptableObject, limited in the
 * editor to the matching interface, and is cast to that interface when handed to its
 * sub-installer.
 */
using Studio.UI;
using Beltarel.Core;
using Zenject;
using Script.Preference;
using Script.Preference.Framework;
using JetBrains.Annotations;
using Script.StudioZenject.PreferenceInstallers;
using UnityEngine;

namespace Script.StudioZenject
{
    /// <summary>
    /// Bind IPreferenceReader to PlayerPrefsPreferenceReaderWriter to be internal, if not provided by implementation <br />
    /// Bind IPreferenceWriter to PlayerPrefsPreferenceReaderWriter to be internal, if not provided by implementation <br />
    /// Bind IPreferenceSerializer to JsonPreferenceSerializer to be internal, if not provided by implementation <br />
    /// <see cref="YesNoDialogDontShowAgainPreferencesInstaller"/> <br />
    /// <see cref="UnityAnalyticsPreferencesInstaller"/> <br />
    /// Bind IPreferences to Preferences if not bound
    /// </summary>
    [CreateAssetMenu(fileName = "PreferencesScriptableObjectInstaller", menuName = "Installers/PreferencesScriptableObjectInstaller")]
    public class PreferencesScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField]
        private YesNoDialogDontShowAgainPreferences _yesNoDialogDontShowAgainPreferences;
        
        /// <summary>
        /// The field is typed as ScriptableObject so Unity can serialize it, and the Expandable
        /// filter limits editor choices to assets implementing the interface. An assigned asset
        /// that does not implement it makes the cast in InstallBindings throw.
        /// </summary>
        [SerializeField]
        [Expandable(directory: "Data/Preferences", subDirectories: true, typeFilters: typeof(IUnityAnalyticsPreferences))]
        private ScriptableObject _unityAnalyticsPreferences;

        [SerializeField]
        [Expandable(directory: "Data/Preferences", subDirectories: true, typeFilters: typeof(IFloatingTooltipForGrabbingPartPreferences))]
        private ScriptableObject _floatingTooltipForGrabbingPartPreferences;

        [SerializeField]
        [Expandable(directory: "Data/Preferences", subDirectories: true, typeFilters: typeof(IHomeScreenPreferences))]
        private ScriptableObject _homeScreenPreferences;
        
        [SerializeField]
        [Expandable(directory: "Data/Preferences", subDirectories: true, typeFilters: typeof(IAppearancePreferences))]
        private ScriptableObject _appearancePreferences;

        [SerializeField]
        [Expandable(directory: "Data/Preferences", subDirectories: true, typeFilters: typeof(ICriticalNotificationPreferences))]
        private ScriptableObject _criticalNotificationPreferences;
        
        [SerializeField]
        [Expandable(directory: "Data/Preferences", subDirectories: true, typeFilters: typeof(IFeedbackNotificationPreferences))]
        private ScriptableObject _feedbackNotificationPreferences;

        public override void InstallBindings()
        {
            var preferenceReaderAbstractIsAlreadyBound = Container.HasBinding<IPreferenceReader>();
            var preferenceWriterAbstractIsAlreadyBound = Container.HasBinding<IPreferenceWriter>();

            // A PlayerPrefsPreferenceReaderWriter is created only when at least one role is
            // unbound. IfNotBound then fills just the missing roles, so when both were missing the
            // reader and writer share this one instance.
            if (!preferenceReaderAbstractIsAlreadyBound || !preferenceWriterAbstractIsAlreadyBound)
            {
                // Container.Instantiate builds the object with injection but does not register it;
                // the two bindings below register it.
                var preferenceReaderWriter = Container.Instantiate<PlayerPrefsPreferenceReaderWriter>();

                Container.Bind<IPreferenceReader>().FromInstance(preferenceReaderWriter).AsSingle().IfNotBound();
                Container.Bind<IPreferenceWriter>().FromInstance(preferenceReaderWriter).AsSingle().IfNotBound();
            }

            // This returns null when IPreferenceSerializer is already bound, and the
            // null-conditional then skips AsSingle and NonLazy.
            Container
                .BindInterfacesToIfNotBound<IPreferenceSerializer, JsonPreferenceSerializer>()?
                .AsSingle()
                .NonLazy();

            YesNoDialogDontShowAgainPreferencesInstaller.Install(Container, _yesNoDialogDontShowAgainPreferences);
            UnityAnalyticsPreferencesInstaller.Install(Container, (IUnityAnalyticsPreferences) _unityAnalyticsPreferences);
            FloatingTooltipForGrabbingPartPreferencesInstaller.Install(Container, (IFloatingTooltipForGrabbingPartPreferences)_floatingTooltipForGrabbingPartPreferences);
            HomeScreenPreferencesInstaller.Install(Container, (IHomeScreenPreferences) _homeScreenPreferences);

            // PriviNexConfig is bound to its own type and created eagerly at startup.
            Container
                .Bind<PriviNexConfig>()
                .AsSingle()
                .NonLazy();

            AppearancePreferencesInstaller.Install(Container, (IAppearancePreferences) _appearancePreferences);
            CriticalNotificationPreferencesInstaller.Install(Container, (ICriticalNotificationPreferences) _criticalNotificationPreferences);
            FeedbackNotificationPreferencesInstaller.Install(Container, (IFeedbackNotificationPreferences) _feedbackNotificationPreferences);

            // Preferences is bound after the reader, writer, serializer and groups, under its own
            // type and all its interfaces. IfNotBound keeps any existing Preferences binding.
            Container
                .BindInterfacesAndSelfTo<Preferences>()
                .AsSingle()
                .NonLazy()
                .IfNotBound();
        }
    }
}
