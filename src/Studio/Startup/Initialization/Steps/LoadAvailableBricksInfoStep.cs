/*
 * Loads brick meta info at initial startup. When the BelleMex config hides unavailable colors in
 * the building palette, the step waits for the load and reports its progress. Otherwise it starts
 * the load in the background. The injected constructor takes the config from Preferences, and the
 * other constructor accepts it directly.
 */
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.Application.Services.Backend;
using Studio.DataModel.Info;
using System;
using System.Threading;
using Zenject;

namespace Studio.Startup.Initialization.Steps
{
    public class LoadAvailableBricksInfoStep : IInitializationStep
    {
        private readonly IBrickMetaInfoService _metaInfoService;
        private readonly BelleMexConfig _belleMexConfig;

        public bool IsCritical => false;
        public bool RequiresInternetConnection => false;
        public OptionalFeature? RequiredFeature => null;
        public InitializationType InitializationType => InitializationType.Initial;

        /// <summary>
        /// Zenject uses this constructor because of the Inject attribute.
        /// </summary>
        [Inject]
        public LoadAvailableBricksInfoStep(IBrickMetaInfoService metaInfoService, Preferences preferences) :
            this(metaInfoService, preferences.BelleMexConfig)
        {
        }

        public LoadAvailableBricksInfoStep(IBrickMetaInfoService metaInfoService, BelleMexConfig belleMexConfig)
        {
            _metaInfoService = metaInfoService;
            _belleMexConfig = belleMexConfig;
        }

        public virtual async UniTask ExecuteAsync(CancellationToken cancellationToken,
            IProgress<BasicProgressData> progress = null)
        {
            if (_belleMexConfig.IsHideUnavailableColorInBuildingPalette)
                await LoadAvailableBricksInfoAsync(progress);
            else
                _metaInfoService.LoadAllMetaInfoAsync().Forget();
        }

        private async UniTask LoadAvailableBricksInfoAsync(IProgress<BasicProgressData> progress)
        {
            // give one frame of processing time
            await UniTask.Yield();

            // This progress object is reported again on each frame while the load runs.
            var progressData = _metaInfoService.LoadAllMetaInfoProgressData;

            var task = _metaInfoService.LoadAllMetaInfoAsync();

            progress?.Report(new BasicProgressData(progressData.Total, 0, progressData.Text));

            // Polls once per frame. The loop ends when the task succeeds, faults or is cancelled.
            // The task is never awaited, so a fault is not rethrown here.
            while (task.Status == UniTaskStatus.Pending)
            {
                progress?.Report(progressData);
                await UniTask.Yield();
            }
        }
    }
}
