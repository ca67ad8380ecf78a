/*
 * Binds the feedback notification preference object when no IFeedbackNotificationPreferences
 * binding exists. Then registers a PreferenceManager for FeedbackNotificationPreferencesData that
 * Zenject creates at container start, with the preference object as its only extra constructor
 * argument.
 */
using Script.Preference;
using Script.Preference.Framework;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class FeedbackNotificationPreferencesInstaller : Zenject.Installer<Script.Preference.IFeedbackNotificationPreferences, FeedbackNotificationPreferencesInstaller>
    {
        private readonly Script.Preference.IFeedbackNotificationPreferences _preferenceObject;
        public FeedbackNotificationPreferencesInstaller(Script.Preference.IFeedbackNotificationPreferences preferenceObject) => _preferenceObject = preferenceObject;
        public override void InstallBindings()
        {
            if (!Container.HasBinding<IFeedbackNotificationPreferences>())
            {
                Container
                    .BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }
            
            // BindInterfacesTo exposes the manager only through its interfaces, not through its
            // concrete type.
            Container.BindInterfacesTo<PreferenceManager<FeedbackNotificationPreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject)
                .NonLazy();
        }
    }
}
