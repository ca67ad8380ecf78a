/*
 * Adds each file path given on the command line to the open queue as a critical initial step,
 * without opening any of them itself. A null list means there is nothing to queue and the step
 * completes at once; an empty list has the same effect because the loop runs zero times.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Services;
using Studio.DataModel.Info;
using Studio.Startup.Initialization;
using Studio.Startup.Services;

namespace Studio.Startup.Initialization.Steps
{
    public class QueueFilesFromCommandLineArgumentsStep : IInitializationStep
    {
        private readonly ICommandLineArgumentsService _commandLineArgumentsService;
        private readonly IQueuedFileOpenService _queuedFileOpenService;

        public bool IsCritical => true;
        public bool RequiresInternetConnection => false;
        public Application.Configuration.OptionalFeature? RequiredFeature => default;
        public InitializationType InitializationType => InitializationType.Initial;
        
        public QueueFilesFromCommandLineArgumentsStep(IQueuedFileOpenService queuedFileOpenService, ICommandLineArgumentsService commandLineArgumentsService)
        {
            _queuedFileOpenService = queuedFileOpenService;
            _commandLineArgumentsService = commandLineArgumentsService;
        }

        public UniTask ExecuteAsync(CancellationToken cancellationToken, System.IProgress<BasicProgressData> progress = null)
        {
            List<string> filesToOpen = _commandLineArgumentsService.FilesToOpen;
            if (filesToOpen is null)
                return UniTask.CompletedTask;

            foreach (string filePath in filesToOpen)
                _queuedFileOpenService.Enqueue(filePath, false);
            
            return UniTask.CompletedTask;
        }
    }
}
