/*
 * Binds the tutorial state object under every interface of its runtime type unless ITutorialState
 * is already bound, then creates a non-lazy PreferenceManager for TutorialConfigurationData that
 * receives that state as its only explicit argument, with no migrator.
 */
using Studio.Application.Preferences;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Zenject;

namespace Studio.Startup.PreferenceInstallers
{
    public class TutorialConfigurationInstaller : Installer<ITutorialState, TutorialConfigurationInstaller>
    {
        private readonly ITutorialState _tutorialState;
        private readonly IPreferenceReader _preferenceReader;

        public TutorialConfigurationInstaller(ITutorialState tutorialState, IPreferenceReader preferenceReader)
        {
            _tutorialState = tutorialState;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            // When a binding already exists it is kept, yet the manager below is still handed
            // _tutorialState itself rather than whatever the container resolves.
            if (!Container.HasBinding<ITutorialState>())
            {
                Container
                    .BindInterfacesTo(_tutorialState.GetType())
                    .FromInstance(_tutorialState)
                    .AsSingle();
            }
            
            Container
                .BindInterfacesTo<PreferenceManager<TutorialConfigurationData>>()
                .AsSingle()
                .WithArguments(_tutorialState)
                .NonLazy();
        }
    }
}
