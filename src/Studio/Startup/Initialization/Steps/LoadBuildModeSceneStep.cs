/*
 * Switches the application into build mode as a critical step of initial startup, after first
 * reporting near-complete progress. The constructor rejects a null scene loading service, so a
 * missing binding fails when the step is built rather than when it runs.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.Application.Services;
using Studio.DataModel.Info;
using Studio.Startup.Initialization;

namespace Studio.Startup.Initialization.Steps
{
    public class LoadBuildModeSceneStep : IInitializationStep
    {
        private readonly ISceneLoadingService _sceneLoadingService;

        public bool IsCritical => true;
        public bool RequiresInternetConnection => false;
        public OptionalFeature? RequiredFeature => default;
        public InitializationType InitializationType => InitializationType.Initial;

        public LoadBuildModeSceneStep(ISceneLoadingService sceneLoadingService)
        {
            _sceneLoadingService = sceneLoadingService ?? throw new ArgumentNullException(nameof(sceneLoadingService));
        }

        public virtual async UniTask ExecuteAsync(CancellationToken cancellationToken, IProgress<BasicProgressData> progress = null)
        {
            // Progress is reported as 99 of 100, which places this step at the very end of the
            // startup progress bar.
            progress?.Report(new BasicProgressData(100, 99, "Loading build scene..."));
            // Yields once before loading, giving the progress report a frame in which it can be
            // shown.
            await UniTask.Yield();
            _sceneLoadingService.LoadBuildMode();
        }
    }
}
