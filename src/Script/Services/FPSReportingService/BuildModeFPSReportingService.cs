/*
 * Supplies build-mode context for low-FPS reports by checking three sources in priority order. A
 * working progress box is reported first, with its counts and percentage. If there is none, an
 * active brick drag is reported with the number of selected bricks and the camera zoom distance.
 * Otherwise the undo/redo service's context is used.
 */
using System.Collections.Generic;
using Serilog;
using Studio.Application.Analytics.Context;
using Studio.Application.Analytics.FPSReporting;
using Studio.Presentation.UI.Presenters;
using Studio.View.Data;
using Zenject;

namespace Script.Services.FPSReportingService
{
    public class BuildModeFPSReportingService : BaseFPSReportingService<BuildModeFPSReportingService>
    {
        public const string ProgressBoxContextTemplate = "ProgressBox: {0} Progress: {1}/{2} ({3}%)";

        public const string DragActionContextTemplate = "Drag Action: {0} bricks selected Zoom Distance: {1}";
        
        private readonly ViewportsManager _viewportsManager;

        public BuildModeFPSReportingService
        (
            IFPSMonitoringService fpsMonitoringService,
            IApplicationContextService applicationContextService,
            List<ILogger> loggers,
            SignalBus signalBus,
            UndoRedoService undoRedoService, 
            FPSReportingServiceConfig config,
            ViewportsManager viewportsManager
        ) 
            : base(fpsMonitoringService, applicationContextService, loggers, undoRedoService, signalBus, config)
        {
            _viewportsManager = viewportsManager;
        }

        protected override object GetContext()
        {
            // Build mode contexts are listed in order of priority
            if (ProgressBox.current is IProgressBox { State: ProgressBoxState.working } progressBox)
            {
                // Uses long arithmetic and truncates the result: 37 of 150 gives 3700 / 150 = 24.
                var percent = progressBox.CurrentCount * 100L / progressBox.TotalCount;
                return string.Format(ProgressBoxContextTemplate, progressBox.Text, progressBox.CurrentCount,
                    progressBox.TotalCount, percent);
            }

            // Selection count and zoom are read only while a brick is being dragged.
            if (SelectionManager.Instance?.DraggingBrick != null)
            {
                var zoomDistance = _viewportsManager.CurrentViewport.ViewportCameraRig.OrbitControl.ZoomDistance;
                return string.Format(DragActionContextTemplate, SelectionManager.Instance.SelectingList.Count,
                    zoomDistance);
            }

            // Fallback used when neither a working progress box nor a drag is active.
            return UndoRedoService.GetContext();
        }
    }
}
