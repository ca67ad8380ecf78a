/*
 * Forces the active building palette to be set up by reading it from the palette database. It runs
 * on every initialization type, is marked critical and completes synchronously.
 */
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.DataModel.Info;
using System;
using System.Threading;

namespace Studio.Startup.Initialization.Steps
{
    public class InitializeBuildingPaletteStep : IInitializationStep
    {
        /// <summary>
        /// Read only for its ActiveBuildingPalette property.
        /// </summary>
        private readonly IPaletteDatabase _paletteDatabase;

        public bool IsCritical => true;
        public bool RequiresInternetConnection => false;
        public OptionalFeature? RequiredFeature => null;
        public InitializationType InitializationType => InitializationType.All;

        public InitializeBuildingPaletteStep(IPaletteDatabase paletteDatabase)
        {
            _paletteDatabase = paletteDatabase;
        }

        public UniTask ExecuteAsync(CancellationToken cancellationToken,
            IProgress<BasicProgressData> progress = null)
        {
            // makes sure the palette is initialized
            _ = _paletteDatabase.ActiveBuildingPalette;
            // Whatever the getter does runs inside ExecuteAsync before this returns. Nothing is
            // awaited.
            return UniTask.CompletedTask;
        }
    }
}
