/*
 * Turns each low-FPS episode reported by the FPS monitor into one structured log entry on every
 * configured logger. Initialize subscribes to the monitor's start and end events and to
 * ContextSignal, and Dispose removes the same three subscriptions. The start handler snapshots the
 * subclass context and the application context. The end handler drops the episode if no start was
 * seen or if it ends inside the initialization threshold; otherwise ReportLowFPSEvent logs it. The
 * report uses a temporary context when one is still within its lifetime and the start snapshot
 * otherwise. The temporary context may be set from any thread under _syncRoot, while the event
 * handlers run on the main thread.
 */
using System;
using System.Collections.Generic;
using Serilog;
using Studio.Application.Analytics.Context;
using Studio.Application.Analytics.FPSReporting;
using Studio.Application.Signals;
using Studio.DataModel.Contexts;
using Zenject;

namespace Script.Services.FPSReportingService
{
    public abstract class BaseFPSReportingService<T> : IFPSReportingService, IInitializable, IDisposable
    {
        /// <summary>
        /// Logged as the first template argument so that entries can be filtered by event type.
        /// </summary>
        public const string LowFPSEventName = "LowFPS";

        /// <summary>
        /// Synchronizes lock on temporary context and associated variables.
        /// </summary>
        private readonly object _syncRoot = new object();
        
        protected readonly IFPSMonitoringService FPSMonitoringService;
        protected readonly IApplicationContextService ApplicationContextService;
        protected readonly List<ILogger> Loggers;
        protected readonly UndoRedoService UndoRedoService;

        private readonly SignalBus _signalBus;
        /// <summary>
        /// Fixed at construction and used as the zero point both for the initialization threshold
        /// and for the reported time since session start.
        /// </summary>
        protected readonly DateTime ReportingSessionStartTime = DateTime.Now;
        private DateTime _temporaryContextSetTime;
        private object _temporaryContext;
        
        /// <summary>
        /// A value of default means no start event has been seen yet. It is never reset after a
        /// report, so after the first start every later end event passes that check.
        /// </summary>
        private DateTime _lowFPSEventStartTime;
        private DateTime _lowFPSEventEndTime;
        private object _contextFromLowFPSEventStart;
        private ApplicationContext _applicationContextFromLowFPSEventStart;
        
        /// <summary>
        /// Milliseconds after ReportingSessionStartTime during which ended episodes are logged as
        /// warnings instead of being reported.
        /// </summary>
        private readonly double _initializationTimeThreshold;
        
        protected BaseFPSReportingService
        (
            IFPSMonitoringService fpsMonitoringService,
            IApplicationContextService applicationContextService,
            List<ILogger> loggers,
            UndoRedoService undoRedoService,
            SignalBus signalBus,
            FPSReportingServiceConfig config
        )
        {
            FPSMonitoringService = fpsMonitoringService;
            ApplicationContextService = applicationContextService;
            Loggers = loggers;
            _signalBus = signalBus;
            UndoRedoService = undoRedoService;
            // The config value is in milliseconds.
            TemporaryContextLifetime = TimeSpan.FromMilliseconds(config.TemporaryContextLifetime);
            _initializationTimeThreshold = config.InitializationTimeThreshold;
        }

        public void Initialize()
        {
            // Both handlers share the start and end fields without a lock, so they rely on the
            // monitor raising these events on the main thread.
            FPSMonitoringService.LowFPSStartEvent += OnLowFPSStartEvent;
            FPSMonitoringService.LowFPSEndEvent += OnLowFPSEndEvent;
            _signalBus.Subscribe<ContextSignal>(OnContextSignal);
        }
        
        /// <summary>
        /// Called at low-FPS start on the main thread; the returned object is logged as the
        /// fallback context.
        /// </summary>
        protected abstract object GetContext();
        
        /// <summary>
        /// Main thread only.
        /// </summary>
        private void OnContextSignal(ContextSignal signal)
        {
            SetTemporaryContext(signal.Context);
        }

        /// <summary>
        /// Thread-safe.
        /// </summary>
        public void SetTemporaryContext(object context)
        {
            lock (_syncRoot)
            {
                _temporaryContextSetTime = DateTime.Now;
                _temporaryContext = context;
            }   
        }
        
        /// <summary>
        /// Lifetime of context set by calling <see cref="SetTemporaryContext"/>.
        /// </summary>
        public TimeSpan TemporaryContextLifetime { get; }

        /// <summary>
        /// Main thread only.
        /// </summary>
        private void OnLowFPSStartEvent(int fps, DateTime eventTime)
        {
            //Capturing context immediately for higher accuracy.
            _contextFromLowFPSEventStart = GetContext();
            // Captured at start together with the subclass context, so both describe the moment
            // the slowdown began rather than when it ended.
            _applicationContextFromLowFPSEventStart = GetApplicationContext();
            _lowFPSEventStartTime = eventTime;
        }

        /// <summary>
        /// Main thread only.
        /// </summary>
        private void OnLowFPSEndEvent(int fps, DateTime eventTime)
        {
            // Guards against an end event with no matching start, which would otherwise produce a
            // duration measured from DateTime.MinValue.
            if (_lowFPSEventStartTime == default)
            {
                foreach (var logger in Loggers)
                {
                    logger.ForContext<T>().Warning("LowFPSEndEvent received without LowFPSStartEvent.");
                }
                return;
            }
            
            _lowFPSEventEndTime = eventTime;
            // Example: if the session started 2,500 ms before the end event and the threshold is
            // 5,000, then 2500 < 5000 and the episode is only warned about.
            var timeSinceSessionStart = (_lowFPSEventEndTime - ReportingSessionStartTime).TotalMilliseconds;
            
            // Don't report if the event occurred during the initialization threshold.
            if (timeSinceSessionStart < _initializationTimeThreshold)
            {
                foreach (var logger in Loggers)
                {
                    logger.ForContext<T>()
                        .Warning(
                            "LowFPSEvent occurred during initialization threshold" +
                            $"\nTime since initialization: {timeSinceSessionStart} ms" +
                            $"\nThreshold: {_initializationTimeThreshold} ms"
                        );
                }
                return;
            }
            
            ReportLowFPSEvent();
        }

        private ApplicationContext GetApplicationContext()
        {
            return ApplicationContextService.GetApplicationContext();
        }

        private void ReportLowFPSEvent()
        {
            // Duration spans from the start event's timestamp to the end event's timestamp, both
            // supplied by the monitor.
            var eventDurationMs = (_lowFPSEventEndTime - _lowFPSEventStartTime).TotalMilliseconds;
            var timeSinceSessionStart = (_lowFPSEventEndTime - ReportingSessionStartTime).TotalMilliseconds;
            
            object temporaryContext;

            //Lock to ensure temporary context is thread safe.
            lock (_syncRoot)
            {
                //Reset temporary context if it has expired.
                if (_temporaryContextSetTime != default &&
                    _lowFPSEventEndTime - _temporaryContextSetTime > TemporaryContextLifetime)
                {
                    // Clearing the stored context here also keeps any later report from using it
                    // until a new context is set.
                    _temporaryContextSetTime = default;
                    _temporaryContext = null;
                    temporaryContext = null;
                }
                else
                {
                    temporaryContext = _temporaryContext;
                }
            }
            
            // A still-valid temporary context takes precedence over the snapshot taken at start.
            var mostRelevantContext = temporaryContext is null
                ? _contextFromLowFPSEventStart
                : temporaryContext;

            foreach (var logger in Loggers)
            {
                // Serilog binds these arguments to FPSLogEvent.Template's placeholders by
                // position, so their order must follow the template.
                logger.ForContext<T>().Information(
                    FPSLogEvent.Template, 
                    LowFPSEventName, 
                    timeSinceSessionStart,
                    eventDurationMs,
                    _applicationContextFromLowFPSEventStart,
                    mostRelevantContext);
            }
        }

        public void Dispose()
        {
            FPSMonitoringService.LowFPSStartEvent -= OnLowFPSStartEvent;
            FPSMonitoringService.LowFPSEndEvent -= OnLowFPSEndEvent;
            _signalBus.Unsubscribe<ContextSignal>(OnContextSignal);
        }
    }
}
