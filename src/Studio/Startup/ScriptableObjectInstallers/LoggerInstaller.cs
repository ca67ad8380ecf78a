/*
 * Binds a Serilog logger whose setup depends on where the code runs. In the editor it writes
 * daily-rolled compact JSON files plus Unity console output, and it binds nothing while an NUnit
 * test is running. In a player build it sends only FPS report events to an analytics sink. Both
 * loggers are created on first resolve and cached.
 */
using NUnit.Framework;
using NUnit.Framework.Internal;
using Serilog;
using Serilog.Events;
using Serilog.Formatting.Compact;
using Script.PriviNex;
using Script.Services;
using Studio.Application.Configuration;
using Studio.Application.Logging.Serilog.DestructuringPolicy;
using Studio.NorveVik.API;
using Studio.Common.Path;
using Studio.Presentation;
using System;
using System.IO;
using UnityEngine;
using Zenject;

namespace Studio.Startup.ScriptableObjectInstallers
{
    [CreateAssetMenu(
        fileName = "LoggerInstaller",
        menuName = "Installers/LoggerInstaller"
    )]
    public class LoggerInstaller : ScriptableObjectInstaller<LoggerInstaller>
    {
        [Tooltip("Log Path folder")]
        [SerializeField] private DynamicPathBase logFolder;
        /// <summary>
        /// With daily rolling, Serilog inserts a date stamp before the extension, so this name
        /// yields files starting "studiolog-" and ending ".log".
        /// </summary>
        [SerializeField] private string logFilename = "studiolog-.log";

        /// <summary>
        /// Set in InstallBindings and read later by CreateGeneralLogger. It must therefore be
        /// assigned before the logger is first resolved.
        /// </summary>
        private string _logFilePath;

        public override void InstallBindings()
        {
            if (UnityEngine.Application.isEditor)
            {
                // While a test is running, the early return leaves no logger bound at all.
                if (TestContext.CurrentTestExecutionContext?.ExecutionStatus == TestExecutionStatus.Running)
                {
                    return;
                }

                _logFilePath = Path.Combine(logFolder.Path, logFilename);

                Container.BindInterfacesTo<Serilog.Core.Logger>()
                    .FromMethod(CreateGeneralLogger)
                    .AsCached();
            }
            else
            {
                Container.BindInterfacesTo<Serilog.Core.Logger>()
                    .FromMethod(CreateFPSAnalyticsLogging)
                    .AsCached();
            }
        }

        /// <summary>
        /// Async moves file writes to a background worker. Rolling keeps at most 31 files, and each
        /// is capped at 1024*1024*1024 = 1,073,741,824 bytes.
        /// </summary>
        private Serilog.Core.Logger CreateGeneralLogger(InjectContext injectContext)
        {
            return new LoggerConfiguration()
                .MinimumLevel.Information()
                .WriteTo.Async(l => l.File(
                    new CompactJsonFormatter(), 
                    _logFilePath,
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 31,
                    fileSizeLimitBytes: 1024 * 1024 * 1024 // 1GiB
                ))
                .WriteTo.Unity3D()
                .CreateLogger();
        }

        private Serilog.Core.Logger CreateFPSAnalyticsLogging(InjectContext injectContext)
        {
            var settings = new FPSEventReportingSettings();
            // Resolved at the moment the logger is created, so IAnalyticsAPI must already be bound
            // in the injecting container.
            var analyticsAPI = injectContext.Container.Resolve<IAnalyticsAPI>();
            
            return new LoggerConfiguration()
                .MinimumLevel.Information()
                .Destructure.With<ApplicationContextDestructuringPolicy>()
                .WriteTo.Logger(configuration =>
                {
                    // ByExcluding drops every event whose template text differs from the FPS event
                    // template, so only those events reach the analytics sink.
                    configuration.Filter.ByExcluding(logEvent => !logEvent.MessageTemplate.Text.Equals(Script.Services.FPSReportingService.FPSLogEvent.Template))
                        .WriteTo.FPSPriviNexAnalyticsSink(analyticsAPI, settings);
                })                
                .CreateLogger();
        }
    }
}
