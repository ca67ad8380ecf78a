using Studio.DataModel.Contexts;

namespace Script.Services.ApplicationContextService
{
    public partial class BuildModeContextService
    {
        /// <summary>
        /// The frame rate, version and mode at the moment of the call.
        /// </summary>
        private ApplicationState GetApplicationState()
        {
            return new ApplicationState
            {
                AverageFramesPerSecond = _fpsMonitoringService.AverageFPS,
                Version = _version,
                Mode = _mode.ToString()
            };
        }
    }
}
