/*
 * Provides instruction-mode context for low-FPS reports; the context is always the undo/redo
 * service's context, with all reporting logic inherited from the base class.
 */
using System.Collections.Generic;
using Serilog;
using Studio.Application.Analytics.Context;
using Studio.Application.Analytics.FPSReporting;
using Zenject;

namespace Script.Services.FPSReportingService
{
    public class InstructionModeFPSReportingService : BaseFPSReportingService<InstructionModeFPSReportingService>
    {
        public InstructionModeFPSReportingService
        (
            IFPSMonitoringService fpsMonitoringService, 
            IApplicationContextService applicationContextService, 
            List<ILogger> loggers,
            UndoRedoService undoRedoService, 
            SignalBus signalBus,
            FPSReportingServiceConfig config
        ) 
            : base(fpsMonitoringService, applicationContextService, loggers, undoRedoService, signalBus, config)
        {
        }

        protected override object GetContext()
        {
            // No mode-specific sources are checked here, unlike in build mode.
            return UndoRedoService.GetContext();
        }
    }
}
