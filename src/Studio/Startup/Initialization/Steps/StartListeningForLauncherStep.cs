/*
 * Starts the file-open message listener and returns an already completed task. The step therefore
 * finishes once listening has begun and waits for no message. It is not critical, needs no
 * internet and ignores its cancellation token and progress.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.Application.Services;
using Studio.DataModel.Info;

namespace Studio.Startup.Initialization.Steps
{
    /// <summary>
    /// Starts listening for file paths that the launcher or the OS sends while the program runs.
    /// </summary>
    public class StartListeningForLauncherStep : IInitializationStep
    {
        private readonly IFileOpenMessageListener _fileOpenMessageListener;

        public bool IsCritical => false;
        public bool RequiresInternetConnection => false;
        public OptionalFeature? RequiredFeature => null;
        public InitializationType InitializationType => InitializationType.Initial;

        public StartListeningForLauncherStep(IFileOpenMessageListener fileOpenMessageListener)
        {
            _fileOpenMessageListener = fileOpenMessageListener;
        }

        public UniTask ExecuteAsync(CancellationToken cancellationToken, IProgress<BasicProgressData> progress = null)
        {
            // The listener keeps running after the step ends; nothing here stops it.
            _fileOpenMessageListener.StartListening();
            return UniTask.CompletedTask;
        }
    }
}
