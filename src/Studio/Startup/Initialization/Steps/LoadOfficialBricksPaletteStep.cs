/*
 * Loads the official parts palette, plus the red data parts when the Enterprise flag is on, as a
 * critical initial step that declares PartnerTool as its required feature. Progress is reported as
 * 0 of 1 before loading and 1 of 1 after it.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using PartnerTool.OfficialBricks;
using PartnerTool.RedData;
using Studio.Application.Configuration;
using Studio.DataModel.Info;
using Studio.Startup.Initialization;
using Zenject;

namespace Studio.Startup.Initialization.Steps
{
    public class LoadOfficialBricksPaletteStep : IInitializationStep
    {
        private readonly IRedDataPartsLoader _redDataPartsLoader;
        private readonly IOfficialPartsLoader _officialPartsLoader;
        private readonly IFeatureFlags _featureFlags;
        
        public bool IsCritical => true;
        public bool RequiresInternetConnection => false;
        public OptionalFeature? RequiredFeature => OptionalFeature.PartnerTool;
        public InitializationType InitializationType => InitializationType.Initial;

        /// <summary>
        /// The red data loader is injected as optional and may therefore be null; it is only
        /// dereferenced when the Enterprise flag is set, so any configuration with that flag must
        /// also bind the loader.
        /// </summary>
        public LoadOfficialBricksPaletteStep(IFeatureFlags featureFlags, [Inject(Optional = true)] IRedDataPartsLoader redDataPartsLoader, IOfficialPartsLoader officialPartsLoader)
        {
            _featureFlags = featureFlags;
            _redDataPartsLoader = redDataPartsLoader;
            _officialPartsLoader = officialPartsLoader;
        }

        public virtual async UniTask ExecuteAsync(CancellationToken cancellationToken, System.IProgress<BasicProgressData> progress = null)
        {
            progress?.Report(new BasicProgressData(1, 0, "Loading Official Bricks Palette..."));
            await UniTask.Yield();
            // When the flag is on, red data parts are loaded before the official parts.
            if (_featureFlags.GetFlag(OptionalFeature.Enterprise))
            {
                _redDataPartsLoader.LoadRedDataParts();
            }
            _officialPartsLoader.LoadOfficialParts();
            progress?.Report(new BasicProgressData(1, 1, "Official Bricks Palette Loaded."));
            // Awaiting an already completed task adds no delay.
            await UniTask.CompletedTask;
        }
    }
}
