using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using PartnerTool.OfficialBricks;
using Studio.Application.Configuration;
using Studio.DataModel.Info;

namespace Studio.Startup.Initialization.Steps
{
    /// <summary>
    /// Downloads a newer official parts database when the partner back end has one; it runs only
    /// when the PartnerTool feature is enabled, before LoadOfficialBricksPaletteStep loads it.
    /// </summary>
    public class UpdateOfficialBricksPaletteStep : IInitializationStep
    {
        private readonly IOfficialPartsUpdater _officialPartsUpdater;

        public bool IsCritical => false;
        public bool RequiresInternetConnection => true;
        public OptionalFeature? RequiredFeature => OptionalFeature.PartnerTool;
        public InitializationType InitializationType => InitializationType.Initial;

        public UpdateOfficialBricksPaletteStep(IOfficialPartsUpdater officialPartsUpdater)
        {
            _officialPartsUpdater = officialPartsUpdater;
        }

        public UniTask ExecuteAsync(CancellationToken cancellationToken, IProgress<BasicProgressData> progress = null)
        {
            return _officialPartsUpdater.UpdateBricksAsync((current, total, message) => progress?.Report(new BasicProgressData(total, current, message)));
        }
    }
}
