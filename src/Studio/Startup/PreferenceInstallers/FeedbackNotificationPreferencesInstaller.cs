/*
 * Binds the feedback notification preference object into the Zenject container and eagerly creates
 * a PreferenceManager for FeedbackNotificationPreferencesData. The instance is bound to its
 * interfaces only if the interface has no binding yet. The manager then receives that object and
 * no migrator, so no older stored value is converted.
 */
using Studio.Application.Preferences;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Zenject;

namespace Studio.Startup.PreferenceInstallers
{
    public class FeedbackNotificationPreferencesInstaller : Installer<IFeedbackNotificationPreferences, FeedbackNotificationPreferencesInstaller>
    {
        private readonly IFeedbackNotificationPreferences _preferenceObject;
    
        public FeedbackNotificationPreferencesInstaller(IFeedbackNotificationPreferences preferenceObject)
        {
            _preferenceObject = preferenceObject;
        }
        
        public override void InstallBindings()
        {
            // Avoids adding a second binding when the interface is already registered.
            if (!Container.HasBinding<IFeedbackNotificationPreferences>())
            {
                Container
                    .BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }
            
            // NonLazy makes the manager exist from container start; WithArguments supplies only
            // the preference object.
            Container
                .BindInterfacesTo<PreferenceManager<FeedbackNotificationPreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject)
                .NonLazy();
        }
    }
}
