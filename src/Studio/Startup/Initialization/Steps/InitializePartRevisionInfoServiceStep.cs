/*
 * Runs the part revision info service's synchronous Initialize on initial startup and returns an
 * already completed task.
 */
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.Application.Services.DataManagement;
using Studio.DataModel.Info;
using System;
using System.Threading;

namespace Studio.Startup.Initialization.Steps
{
    public class InitializePartRevisionInfoServiceStep : IInitializationStep
    {
        private readonly IStudioPartRevisionInfoService _partRevisionInfoService;

        public bool IsCritical => false;
        public bool RequiresInternetConnection => false;
        public OptionalFeature? RequiredFeature => null;
        public InitializationType InitializationType => InitializationType.Initial;

        public InitializePartRevisionInfoServiceStep(IStudioPartRevisionInfoService partRevisionInfoService)
        {
            _partRevisionInfoService = partRevisionInfoService;
        }
        
        public virtual UniTask ExecuteAsync(CancellationToken cancellationToken,
            IProgress<BasicProgressData> progress = null)
        {
            // ExecuteAsync is not async, so an exception from Initialize is thrown straight to the
            // caller instead of through the returned task.
            _partRevisionInfoService.Initialize();
            return UniTask.CompletedTask;
        }
    }
}
