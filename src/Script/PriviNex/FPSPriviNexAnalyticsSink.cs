using System.IO;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Json;
using Studio.Application.Configuration;
using Studio.NorveVik.API;

namespace Script.PriviNex
{
    /// <summary>
    /// Sends the FPS log events to the analytics API as custom tracked events: the event name, then
    /// the other properties as one JSON object. At most MaxReportedEvents go out in a session, each
    /// DelayReportMilliSeconds after it was logged.
    /// </summary>
    public class FPSPriviNexAnalyticsSink : ILogEventSink
    {
        private const string k_EventNameProperty = "EventName";

        private readonly IAnalyticsAPI _analyticsAPI;
        private readonly FPSEventReportingSettings _settings;
        private readonly JsonValueFormatter _valueFormatter = new JsonValueFormatter(typeTagName: null);
        private int _acceptedEvents;

        public FPSPriviNexAnalyticsSink(IAnalyticsAPI analyticsAPI, FPSEventReportingSettings settings)
        {
            _analyticsAPI = analyticsAPI;
            _settings = settings;
        }

        public void Emit(LogEvent logEvent)
        {
            // Counted when logged, so events still waiting for their delay count too.
            if (Interlocked.Increment(ref _acceptedEvents) > _settings.MaxReportedEvents)
                return;

            var eventName = logEvent.Properties.TryGetValue(k_EventNameProperty, out var name) && name is ScalarValue { Value: string text }
                ? text
                : logEvent.MessageTemplate.Text;
            var payload = new StringWriter();
            _valueFormatter.Format(new StructureValue(logEvent.Properties
                .Where(property => property.Key != k_EventNameProperty)
                .Select(property => new LogEventProperty(property.Key, property.Value))), payload);

            ReportAsync(eventName, payload.ToString()).Forget();
        }

        private async UniTask ReportAsync(string eventName, string payload)
        {
            await UniTask.Delay(_settings.DelayReportMilliSeconds, DelayType.Realtime);
            await _analyticsAPI.RequestTrackActivityAsync((int)EventCodeForTracking.Custom, eventName, payload);
        }
    }
}
