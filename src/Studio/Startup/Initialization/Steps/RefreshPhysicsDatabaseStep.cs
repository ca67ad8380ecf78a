/*
 * Initializes each injected physics database service in list order as a critical step of initial
 * startup, after a one-frame yield and a progress report of 99 of 100. With an empty list, the
 * step only yields and reports progress.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Physics;
using Studio.DataModel.Info;
using Studio.Startup.Initialization;

namespace Studio.Startup.Initialization.Steps
{
    public class RefreshPhysicsDatabaseStep : IInitializationStep
    {
        private readonly List<IPhysicsDatabaseService> _physicsDatabaseServices;

        public bool IsCritical => true;
        public bool RequiresInternetConnection => false;
        public Application.Configuration.OptionalFeature? RequiredFeature => default;
        public InitializationType InitializationType => InitializationType.Initial;

        public RefreshPhysicsDatabaseStep(List<IPhysicsDatabaseService> physicsDatabaseServices)
        {
            _physicsDatabaseServices = physicsDatabaseServices;
        }

        public virtual async UniTask ExecuteAsync(CancellationToken cancellationToken, System.IProgress<BasicProgressData> progress = null)
        {
            // Here the yield comes before the progress report, which is the reverse of the order
            // in LoadBuildModeSceneStep.
            await UniTask.Yield();
            progress?.Report(new BasicProgressData(100, 99, "Loading database..."));
            // The services are initialized one after another; if one throws, the services after it
            // are not initialized.
            foreach (var physicsDatabaseService in _physicsDatabaseServices)
                physicsDatabaseService.Initialize();
        }
    }
}
