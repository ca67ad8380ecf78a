using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.Application.Utility;
using Studio.DataModel.Info;

namespace Studio.Startup.Initialization.Steps
{
    /// <summary>
    /// On the first run, sets the rendering quality to the level this machine's graphics and
    /// processors suggest; later runs keep the user's choice.
    /// </summary>
    public class SetSuggestedQualityLevelOnFirstRunStep : IInitializationStep
    {
        private readonly Preferences _preferences;

        public bool IsCritical => false;
        public bool RequiresInternetConnection => false;
        public OptionalFeature? RequiredFeature => null;
        public InitializationType InitializationType => InitializationType.Initial;

        public SetSuggestedQualityLevelOnFirstRunStep(Preferences preferences)
        {
            _preferences = preferences;
        }

        public UniTask ExecuteAsync(CancellationToken cancellationToken, IProgress<BasicProgressData> progress = null)
        {
            if (_preferences.BelleMexConfig.IsTheFirstRun)
                _preferences.Appearance.RenderingQuality.Value = GraphicPerformanceUtility.SuggestedQualityLevel();
            return UniTask.CompletedTask;
        }
    }
}
