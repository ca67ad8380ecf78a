using Studio.DataModel.Contexts;

namespace Script.Services.ApplicationContextService
{
    public partial class InstructionModeContextService
    {
        /// <summary>
        /// The frame rate, version and mode at the moment of the call; the mode names the open
        /// instruction view too, e.g. "InstructionMode/PageDesign".
        /// </summary>
        private ApplicationState GetApplicationState()
        {
            _instructionModeUIManager ??= InstructionModeUIManager.Current;
            var mode = _mode.ToString();
            if (_instructionModeUIManager != null)
            {
                mode += "/" + _instructionModeUIManager.Mode;
            }

            return new ApplicationState
            {
                AverageFramesPerSecond = _fpsMonitoringService.AverageFPS,
                Version = _version,
                Mode = mode
            };
        }
    }
}
