/*
 * Opens every file that has been queued so far and waits until all of them are open, as a critical
 * step of initial startup. Files are only added to the queue elsewhere; this step starts the queue
 * processing and then waits for it to finish.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Services;
using Studio.DataModel.Info;
using Studio.Startup.Initialization;

namespace Studio.Startup.Initialization.Steps
{
    public class OpenFilesFromQueueStep : IInitializationStep
    {
        private readonly IQueuedFileOpenService _queuedFileOpenService;

        public bool IsCritical => true;
        public bool RequiresInternetConnection => false;
        public Application.Configuration.OptionalFeature? RequiredFeature => default;
        public InitializationType InitializationType => InitializationType.Initial;

        public OpenFilesFromQueueStep(IQueuedFileOpenService queuedFileOpenService)
        {
            _queuedFileOpenService = queuedFileOpenService;
        }

        public async UniTask ExecuteAsync(CancellationToken cancellationToken, System.IProgress<BasicProgressData> progress = null)
        {
            // Only the starting progress of 0 of 1 is reported; this step never reports
            // completion.
            progress?.Report(new BasicProgressData(1, 0, "Opening Files..."));
            
            // short delay for waiting signal loading end up
            await UniTask.Delay(100, DelayType.Realtime, PlayerLoopTiming.Update, cancellationToken);
            
            // The wait task is taken before processing starts, so it already exists when the queue
            // begins; a queue that finishes at once is still observed by it.
            var wait = _queuedFileOpenService.WaitForAllCurrentFilesToBeOpenedAsync();
            _queuedFileOpenService.StartProcessingQueue();
            await wait;
        }
    }
}
