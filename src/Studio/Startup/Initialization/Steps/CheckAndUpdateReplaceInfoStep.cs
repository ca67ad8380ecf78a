/*
 * Checks the replace info update service for a newer update and, if one exists, downloads and
 * applies it during initial startup. It needs an internet connection and is not critical.
 */
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.Application.Services.DataManagement;
using Studio.DataModel.Info;
using System;
using System.Threading;

namespace Studio.Startup.Initialization.Steps
{
    public class CheckAndUpdateReplaceInfoStep : IInitializationStep
    {
        private readonly IReplaceInfoUpdateService _replaceInfoUpdateService;

        public bool IsCritical => false;
        public bool RequiresInternetConnection => true;
        public OptionalFeature? RequiredFeature => null;
        public InitializationType InitializationType => InitializationType.Initial;

        public CheckAndUpdateReplaceInfoStep(IReplaceInfoUpdateService replaceInfoUpdateService)
        {
            _replaceInfoUpdateService = replaceInfoUpdateService;
        }

        public virtual async UniTask ExecuteAsync(CancellationToken cancellationToken,
            IProgress<BasicProgressData> progress = null)
        {
            var updateAvailable = await _replaceInfoUpdateService.CheckNewUpdateAsync();

            // No update means no progress report and no download.
            if (!updateAvailable)
                return;
            
            // Cancellation is checked only after the availability check, because
            // CheckNewUpdateAsync takes no token.
            cancellationToken.ThrowIfCancellationRequested();
            
            // Reports 5 of 100 once. The download reports no further progress through this step.
            progress?.Report(new BasicProgressData(100, 5, "Updating replace info..."));
            await _replaceInfoUpdateService.DownloadAndApplyNewUpdateAsync(cancellationToken);
        }
    }
}
