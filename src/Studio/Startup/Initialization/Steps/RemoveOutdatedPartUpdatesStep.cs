/*
 * Deletes the locally stored part updates that the parts update service reports as outdated, then
 * rebuilds the parts index and announces the change on the signal bus. When nothing is outdated,
 * the step only yields and reports progress. Progress jumps from 10 to 95 of 100 once deletion
 * starts. The step is non-critical and observes cancellation at its yields and after the rebuild.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Services.DataManagement;
using Studio.Application.Signals;
using Studio.DataModel.Info;
using Zenject;

namespace Studio.Startup.Initialization.Steps
{
    public class RemoveOutdatedPartUpdatesStep : IInitializationStep
    {
        private readonly IPartsUpdateService _partsUpdateService;
        private readonly IFileSystemService _fileSystemService;
        private readonly INewPartsUpdatePathList _newPartsUpdatePathList;
        private readonly SignalBus _signalBus;

        public bool IsCritical => false;
        public bool RequiresInternetConnection => false;
        public Application.Configuration.OptionalFeature? RequiredFeature => default;
        public InitializationType InitializationType => InitializationType.Initial;

        public RemoveOutdatedPartUpdatesStep(IPartsUpdateService partsUpdateService,
                                             IFileSystemService fileSystemService,
                                             INewPartsUpdatePathList newPartsUpdatePathList,
                                             SignalBus signalBus)
        {
            _partsUpdateService = partsUpdateService;
            _fileSystemService = fileSystemService;
            _newPartsUpdatePathList = newPartsUpdatePathList;
            _signalBus = signalBus;
        }
        
        public virtual async UniTask ExecuteAsync(CancellationToken cancellationToken, System.IProgress<BasicProgressData> progress = null)
        {
            // The yield takes the token, so a cancellation that was already requested ends the
            // step here, before any updates are checked.
            await UniTask.Yield(cancellationToken);
            progress?.Report(new BasicProgressData(100, 10, "Checking database..."));
            
            List<string> outdatedLocalNewPartsUpdates = _partsUpdateService.GetOutdatedLocalUpdates();
            
            if (outdatedLocalNewPartsUpdates.Count > 0)
            {
                progress?.Report(new BasicProgressData(100, 95, "Rebuilding database..."));
                await UniTask.Yield(cancellationToken);
                foreach (var path in outdatedLocalNewPartsUpdates)
                    _fileSystemService.DeleteDirectory(path, recursive: true);
                
                // The rebuild runs after deletion so that the index no longer lists the removed
                // updates; it takes no token, so cancellation is checked only once it finishes.
                await _partsUpdateService.RebuildIndexAsync();

                // Bail early if the operation was cancelled, otherwise we might get
                // a NewPartsDownloadedSignal that never gets fired.
                cancellationToken.ThrowIfCancellationRequested();
                
                // The path list cache is invalidated before the signal fires, so listeners that
                // read the list see the state after the rebuild.
                _newPartsUpdatePathList.InvalidateCache();
                _signalBus.Fire<NewPartsDownloadedSignal>();
            }
        }
    }
}
