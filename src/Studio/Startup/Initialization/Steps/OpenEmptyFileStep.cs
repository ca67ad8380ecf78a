/*
 * Creates an empty model through the file loading service as a critical step of initial startup.
 * The model is created before the completed task is returned, and the cancellation token and
 * progress reporter are not used.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services;

namespace Studio.Startup.Initialization.Steps
{
    public class OpenEmptyFileStep : IInitializationStep
    {
        private readonly IFileLoadingService _fileLoadingService;

        public OpenEmptyFileStep(IFileLoadingService fileLoadingService)
        {
            _fileLoadingService = fileLoadingService;
        }
        
        public bool IsCritical => true;
        public bool RequiresInternetConnection => false;
        public Application.Configuration.OptionalFeature? RequiredFeature => default;
        public InitializationType InitializationType => InitializationType.Initial;

        public UniTask ExecuteAsync(CancellationToken cancellationToken, System.IProgress<DataModel.Info.BasicProgressData> progress = null)
        {
            _fileLoadingService.CreateEmptyModel();
            return UniTask.CompletedTask;
        }
    }
}
