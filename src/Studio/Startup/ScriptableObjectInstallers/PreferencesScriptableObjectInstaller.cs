/*
 * Sets up preference storage and all preference objects in the container. It first makes sure a
 * reader, a writer, a serializer and encrypted storage exist. It then hands each serialized
 * preference asset to its own installer and binds the Preferences aggregate. Last, it exposes
 * several values held by Preferences as bindings of their own. Most bindings use IfNotBound
 * guards, so an outer container that already holds a service keeps its version.
 */
using Beltarel.Core;
using Studio.Application.Configuration;
using Studio.Application.Preferences;
using Studio.PreferencesFramework;
using Studio.Startup.PreferenceInstallers;
using Studio.Startup.Utility;
using UnityEngine;
using Zenject;
using Studio.Application.Services.StudioSnowplowTracking;
using Studio.Application.Utility;

namespace Studio.Startup.ScriptableObjectInstallers
{
    [CreateAssetMenu(fileName = "PreferencesScriptableObjectInstaller", menuName = "Installers/PreferencesScriptableObjectInstaller")]
    public class PreferencesScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField]
        private YesNoDialogDontShowAgainPreferences _yesNoDialogDontShowAgainPreferences;

        /// <summary>
        /// These fields are stored as ScriptableObject and cast to their interface in
        /// InstallBindings. Because the cast is explicit, an asset that does not implement the
        /// interface throws InvalidCastException at install, while a null field passes through as
        /// null.
        /// </summary>
        [SerializeField, Expandable(false, "/Data/Preferences", true, false, new[] { typeof(IUnityAnalyticsPreferences) })]
        private ScriptableObject _unityAnalyticsPreferences;

        [SerializeField, Expandable(false, "/Data/Preferences", true, false, new[] { typeof(IFloatingTooltipForGrabbingPartPreferences) })]
        private ScriptableObject _floatingTooltipForGrabbingPartPreferences;

        [SerializeField, Expandable(false, "/Data/Preferences", true, false, new[] { typeof(IFloatingTooltipForSelectedFlexibleSubPartPreferences) })]
        private ScriptableObject _floatingTooltipForSelectedFlexibleSubPartPreferences;

        [SerializeField, Expandable(false, "/Data/Preferences", true, false, new[] { typeof(IHomeScreenPreferences) })]
        private ScriptableObject _homeScreenPreferences;

        [SerializeField, Expandable(false, "/Data/Preferences", true, false, new[] { typeof(IAppearancePreferences) })]
        private ScriptableObject _appearancePreferences;

        [SerializeField, Expandable(false, "/Data/Preferences", true, false, new[] { typeof(ICriticalNotificationPreferences) })]
        private ScriptableObject _criticalNotificationPreferences;

        [SerializeField, Expandable(false, "/Data/Preferences", true, false, new[] { typeof(IFeedbackNotificationPreferences) })]
        private ScriptableObject _feedbackNotificationPreferences;

        [SerializeField, Expandable(false, "/Data/Preferences", true, false, new[] { typeof(IStoredUserInfoPreference) })]
        private ScriptableObject _storedUserInfoPreference;

        [SerializeField, Expandable(false, "/Data/Preferences", true, false, new[] { typeof(IPriceGuidePreferences) })]
        private ScriptableObject _priceGuidePreferences;

        public override void InstallBindings()
        {
            // When either binding is missing, one PlayerPrefs-based object is created to serve as
            // both reader and writer. If only the reader already exists, the IfNotBound guard
            // keeps it and only the writer binds to the new object.
            if (!Container.HasBinding<IPreferenceReader>()
                || !Container.HasBinding<IPreferenceWriter>())
            {
                var preferenceReaderWriter = Container.Instantiate<PlayerPrefsPreferenceReaderWriter>();
                Container.Bind<IPreferenceReader>()
                    .FromInstance(preferenceReaderWriter)
                    .AsSingle()
                    .IfNotBound();

                Container.Bind<IPreferenceWriter>()
                    .FromInstance(preferenceReaderWriter)
                    .AsSingle()
                    .IfNotBound();
            }

            // The null-conditional skips AsSingle and NonLazy whenever BindInterfacesToIfNotBound
            // returns null.
            Container.BindInterfacesToIfNotBound<IPreferenceSerializer, JsonPreferenceSerializer>()?.AsSingle().NonLazy();
            Container.BindInterfacesToIfNotBound<IEncryptedPreferenceStorage, EncryptedPreferenceStorage>()?.AsSingle().NonLazy();

            // Each preference installer receives the container and its asset, and they run in this
            // order.
            YesNoDialogDontShowAgainPreferencesInstaller.Install(Container, _yesNoDialogDontShowAgainPreferences);
            UnityAnalyticsPreferencesInstaller.Install(Container, (IUnityAnalyticsPreferences)_unityAnalyticsPreferences);
            FloatingTooltipForGrabbingPartPreferencesInstaller.Install(Container, (IFloatingTooltipForGrabbingPartPreferences)_floatingTooltipForGrabbingPartPreferences);
            FloatingTooltipForSelectedFlexibleSubPartPreferencesInstaller.Install(Container, (IFloatingTooltipForSelectedFlexibleSubPartPreferences)_floatingTooltipForSelectedFlexibleSubPartPreferences);
            HomeScreenPreferencesInstaller.Install(Container, (IHomeScreenPreferences)_homeScreenPreferences);
            // Bound without a guard, so installing this into a container that already has
            // PriviNexConfig gives a duplicate binding.
            Container.Bind<PriviNexConfig>().AsSingle().NonLazy();
            AppearancePreferencesInstaller.Install(Container, (IAppearancePreferences)_appearancePreferences);
            CriticalNotificationPreferencesInstaller.Install(Container, (ICriticalNotificationPreferences)_criticalNotificationPreferences);
            FeedbackNotificationPreferencesInstaller.Install(Container, (IFeedbackNotificationPreferences)_feedbackNotificationPreferences);
            StoredUserInfoPreferenceInstaller.Install(Container, (IStoredUserInfoPreference)_storedUserInfoPreference);
            PriceGuidePreferencesInstaller.Install(Container, (IPriceGuidePreferences)_priceGuidePreferences);

            // Preferences is created at startup, and its properties feed the four bindings below.
            Container.BindInterfacesAndSelfTo<Preferences>()
                .AsSingle()
                .NonLazy()
                .IfNotBound();
            // With no scope given, these bindings are transient, so each resolve runs the lambda
            // again and returns whatever the shared Preferences holds at that moment.
            Container.Bind<NPSSurveyConfig>()
                .FromMethod(c => c.Container.Resolve<Preferences>().NPSConfig);
            Container.Bind<IRecentlyOpenedModels>()
                .FromMethod(c => c.Container.Resolve<Preferences>().RecentlyOpenedModels);
            Container.Bind<ViewportsLayoutInfo>()
                .FromMethod(c => c.Container.Resolve<Preferences>().ViewportsLayoutInfo);
            Container.Bind<LayoutInfo>()
                .FromMethod(c => c.Container.Resolve<Preferences>().LayoutInfo);
        }
    }
}
