/*
 * Downloads newly available parts database updates at startup. ExecuteAsync asks the parts update
 * service which updates to fetch. If there are any, UpdateNewsPartsAsync deletes outdated local
 * updates and downloads each update in turn while reporting progress. It then rebuilds the index,
 * invalidates the cached path list, fires NewPartsDownloadedSignal and reloads part and version
 * info. If a download or the rebuild fails, all cached updates are removed and the index is
 * rebuilt without them.
 */
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Services.DataManagement;
using Studio.Application.Signals;
using Studio.DataModel.Info;
using System;
using System.Collections.Generic;
using System.Threading;
using Zenject;
using Debug = UnityEngine.Debug;
using Mathf = UnityEngine.Mathf;

namespace Studio.Startup.Initialization.Steps
{
    public class CheckAndDownloadNewPartsUpdateStep : IInitializationStep
    {
        public OptionalFeature? RequiredFeature => OptionalFeature.NewPartDownloads;
        public bool IsCritical => false;
        public bool RequiresInternetConnection => true;
        public InitializationType InitializationType => InitializationType.Initial;
        private readonly IPartsUpdateService _partsUpdateService;
        private readonly IPartInfoService _partInfoService;
        private readonly IStudioVersionInfoService _studioVersionInfoService;
        private readonly IFileSystemService _fileSystemService;
        private readonly INewPartsUpdatePathList _newPartsUpdatePathList;
        private readonly SignalBus _signalBus;

        public CheckAndDownloadNewPartsUpdateStep(
            IPartsUpdateService partsUpdateService,
            IPartInfoService partInfoService,
            IStudioVersionInfoService studioVersionInfoService,
            IFileSystemService fileSystemService,
            INewPartsUpdatePathList newPartsUpdatePathList,
            SignalBus signalBus)
        {
            _partsUpdateService = partsUpdateService;
            _partInfoService = partInfoService;
            _studioVersionInfoService = studioVersionInfoService;
            _fileSystemService = fileSystemService;
            _newPartsUpdatePathList = newPartsUpdatePathList;
            _signalBus = signalBus;
        }

        public virtual async UniTask ExecuteAsync(CancellationToken cancellationToken,
            IProgress<BasicProgressData> progress = null)
        {
            // give one frame of processing time
            await UniTask.Yield();
            
            Debug.Log("CheckNewPartsUpdate");
            
            var newPartsUpdateInfos = await _partsUpdateService.PrepareDownloadNewUpdatesAsync();
            
            // An empty list means no progress report and no index rebuild.
            if (newPartsUpdateInfos.Count > 0)
                await UpdateNewsPartsAsync(newPartsUpdateInfos, cancellationToken, progress);
        }

        private async UniTask UpdateNewsPartsAsync(List<PartsUpdateInfo> newPartsUpdateInfos,
            CancellationToken cancellationToken,
            IProgress<BasicProgressData> progress)
        {
            // give one frame of processing time
            await UniTask.Yield(cancellationToken);
            
            Debug.Log("Download New Parts");
            
            progress?.Report(new BasicProgressData(100, 0, "New parts database is available..."));
            
            await UniTask.Yield(cancellationToken);

            // Outdated local updates are deleted before downloading, even if the downloads later
            // fail.
            var localUpdatesToDelete = _partsUpdateService.GetOutdatedLocalUpdates();

            foreach (var localUpdateToDelete in localUpdatesToDelete)
                _fileSystemService.DeleteDirectory(localUpdateToDelete, true);

            bool updateFailed = false;
            
            foreach (var newPartsUpdateInfo in newPartsUpdateInfos)
            {
                // Progress rises to 90 of 100 across the downloads. With 3 updates it reports 30,
                // 60 and 90. IndexOf scans the list again on each pass.
                progress?.Report(new BasicProgressData(100,
                    Mathf.RoundToInt(1f * (newPartsUpdateInfos.IndexOf(newPartsUpdateInfo) + 1) / newPartsUpdateInfos.Count * 90),
                    "Downloading new parts updates..."));
                
                await UniTask.Yield(cancellationToken);
                
                // Each update is downloaded in its own call. One failed download does not stop the
                // others from being tried.
                List<PartsUpdateInfo> singleNewUpdate = new() { newPartsUpdateInfo };
                var downloadSuccess = await _partsUpdateService.DownloadNewUpdatesAsync(singleNewUpdate);
                if (!downloadSuccess)
                    updateFailed = true;
                
                // Cancellation is checked after each download returns, not during it.
                cancellationToken.ThrowIfCancellationRequested();
            }

            // The index is rebuilt with the new updates only if every download succeeded.
            if (!updateFailed)
            {
                progress?.Report(new BasicProgressData(100, 95, "Rebuilding database..."));
                await UniTask.Yield(cancellationToken);
                
                try
                {
                    await _partsUpdateService.RebuildIndexAsync();
                    cancellationToken.ThrowIfCancellationRequested();
                    // The path list cache is cleared before the signal fires, so signal handlers
                    // that read the list do not get stale cached paths.
                    _newPartsUpdatePathList.InvalidateCache();
                    _signalBus.Fire<NewPartsDownloadedSignal>();

                    _partInfoService.LoadNewPartsUpdates();
                    _studioVersionInfoService.ReloadVersionInfo();
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown as is, not treated as a failed update, so the
                    // cleanup below is skipped.
                    throw;
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    // Any other error from the rebuild or the reloads falls through to the
                    // cleanup.
                    updateFailed = true;
                }
            }
            
            // Not a critical asset - new features are disabled until this succeeds (no need to retry)
            if (updateFailed)
            {
                // Cleanup drops every cached update and rebuilds the index without them.
                // Exceptions from this path are not caught.
                _partsUpdateService.RemoveAllCachedUpdates();
                await _partsUpdateService.RebuildIndexAsync();
                cancellationToken.ThrowIfCancellationRequested();
                _newPartsUpdatePathList.InvalidateCache();
                _signalBus.Fire<NewPartsDownloadedSignal>();
            }
        }
    }
}
