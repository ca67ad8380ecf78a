/*
 * Startup step that hands contest palette updating to the contest palette update service and
 * passes the cancellation token through. It needs an internet connection and the Contests feature.
 * It runs only for the initial initialization type and is not critical.
 */
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.Application.Services.DataManagement;
using Studio.DataModel.Info;
using System;
using System.Threading;

namespace Studio.Startup.Initialization.Steps
{
    public class CheckAndUpdateContestPalettesStep : IInitializationStep
    {
        private readonly IContestPaletteUpdateService _contestPaletteUpdater;

        public bool IsCritical => false;
        public bool RequiresInternetConnection => true;
        public OptionalFeature? RequiredFeature => OptionalFeature.Contests;
        public InitializationType InitializationType => InitializationType.Initial;

        public CheckAndUpdateContestPalettesStep(IContestPaletteUpdateService contestPaletteUpdater)
        {
            _contestPaletteUpdater = contestPaletteUpdater;
        }

        public virtual async UniTask ExecuteAsync(CancellationToken cancellationToken,
            IProgress<BasicProgressData> progress = null)
        {
            // The progress argument is ignored; only the service call is awaited.
            await _contestPaletteUpdater.UpdateContestPaletteAsync(cancellationToken);
        }
    }
}
