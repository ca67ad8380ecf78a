// Stand-in for the engine's Serilog sink package (Serilog.Sinks.Unity3D), written from the program's
// call `WriteTo.Unity3D()`: each event is rendered and written to UnityEngine.Debug by its level.
using System;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog
{
    public static class Unity3DLoggerConfigurationExtensions
    {
        public static LoggerConfiguration Unity3D(this LoggerSinkConfiguration sinkConfiguration)
        {
            return sinkConfiguration.Sink(new Unity3DSink());
        }
    }

    /// <summary>Errors and fatal events go to LogError, warnings to LogWarning, the rest to Log.</summary>
    public sealed class Unity3DSink : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage();
            if (logEvent.Exception != null)
            {
                message += Environment.NewLine + logEvent.Exception;
            }
            switch (logEvent.Level)
            {
                case LogEventLevel.Fatal:
                case LogEventLevel.Error:
                    UnityEngine.Debug.LogError(message);
                    break;
                case LogEventLevel.Warning:
                    UnityEngine.Debug.LogWarning(message);
                    break;
                default:
                    UnityEngine.Debug.Log(message);
                    break;
            }
        }
    }
}
