/*
 * Builds a JSON payload for each tracked context and posts it over HTTP without waiting, so Track
 * returns at once. Track checks the tracking flag and hands off to SendAsync, which awaits the
 * configuration, builds the body with BuildPayload and posts it to the URI from GetCollectorUri.
 * The subject and the tracking flag are shared fields read when each send runs. Every failure ends
 * in a logged warning, never in an exception to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Studio.Snowplow.Tracking;
using UnityEngine;

namespace Script.Services.Analytics
{
    /// <summary>
    /// Tracker that sends each tracked event, with its contexts and the subject set for the user,
    /// as a self-describing event to the collector named in the tracking configuration. Events are
    /// sent from its start until StopEventTracking (and again after StartEventTracking); a failed
    /// send is logged and dropped.
    /// </summary>
    public class LEGOSnowplowTrackerDecorator : ITracking, IDisposable
    {
        private const string k_CollectorPath = "/com.snowplowanalytics.snowplow/tp2";
        private const string k_PayloadSchema = "iglu:com.snowplowanalytics.snowplow/payload_data/jsonschema/1-0-4";
        private const string k_UnstructEventSchema = "iglu:com.snowplowanalytics.snowplow/unstruct_event/jsonschema/1-0-0";
        private const string k_ContextsSchema = "iglu:com.snowplowanalytics.snowplow/contexts/jsonschema/1-0-1";

        private readonly IConfigurationProvider _configurationProvider;
        private readonly HttpClient _httpClient = new HttpClient();
        private string _userId;
        private string _ipAddress;
        /// <summary>
        /// Starts true, so events are sent before StartEventTracking is ever called.
        /// </summary>
        private bool _isTracking = true;

        public LEGOSnowplowTrackerDecorator(IConfigurationProvider configurationProvider)
        {
            _configurationProvider = configurationProvider;
        }

        public void Track(ITrackingContext trackingContext, ITrackingContext[] optionalContexts = null)
        {
            if (!_isTracking || trackingContext == null)
            {
                return;
            }

            // Forget runs the send without awaiting it, and SendAsync catches its own exceptions,
            // so none reach this caller.
            SendAsync(trackingContext, optionalContexts).Forget();
        }

        public void SetSubject(string userId, string ipAddress = null)
        {
            _userId = userId;
            _ipAddress = ipAddress;
        }

        public void StartEventTracking()
        {
            _isTracking = true;
        }

        public void StopEventTracking()
        {
            _isTracking = false;
        }

        public void Dispose()
        {
            _isTracking = false;
            _httpClient.Dispose();
        }

        private async UniTaskVoid SendAsync(ITrackingContext trackingContext, ITrackingContext[] optionalContexts)
        {
            try
            {
                var configuration = await _configurationProvider.GetConfigurationAsync();
                // With no configuration or no collector set, the event is dropped without any log.
                if (configuration == null || string.IsNullOrEmpty(configuration.UnconsentedTrackingCollector))
                {
                    return;
                }

                // The subject is read here, after the configuration arrives, so a SetSubject call
                // made between Track and this point changes what is sent.
                var body = BuildPayload(configuration, trackingContext, optionalContexts);
                using var content = new StringContent(body, Encoding.UTF8, "application/json");
                using var response = await _httpClient.PostAsync(GetCollectorUri(configuration.UnconsentedTrackingCollector), content);
                if (!response.IsSuccessStatusCode)
                {
                    // A reply outside the 2xx range is only logged, and the event is not retried.
                    Debug.LogWarning($"Tracking event {trackingContext.Name} was refused: {(int)response.StatusCode}");
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Tracking event {trackingContext.Name} was not sent: {e.Message}");
            }
        }

        /// <summary>
        /// Adds an http scheme only when none is given and trims trailing slashes before the fixed
        /// path. So "host/" and "host" yield the same URI, and a value that already has a scheme
        /// keeps it.
        /// </summary>
        private static string GetCollectorUri(string collector)
        {
            var baseUri = collector.Contains("://") ? collector : "http://" + collector;
            return baseUri.TrimEnd('/') + k_CollectorPath;
        }

        /// <summary>
        /// Nests the event twice: the context becomes a schema-plus-data object, wrapped in the
        /// unstructured-event schema and serialized to a string inside the event fields. Those
        /// fields then go as a one-element array under the payload schema.
        /// </summary>
        private string BuildPayload(IConfiguration configuration, ITrackingContext trackingContext, ITrackingContext[] optionalContexts)
        {
            var unstructEvent = new Dictionary<string, object>
            {
                ["schema"] = k_UnstructEventSchema,
                ["data"] = ToSelfDescribing(trackingContext)
            };

            var eventData = new Dictionary<string, object>
            {
                ["e"] = "ue",
                ["p"] = "pc",
                ["aid"] = configuration.ApplicationId,
                ["tna"] = configuration.ApplicationNamespace,
                ["eid"] = Guid.NewGuid().ToString(),
                ["dtm"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(),
                ["ue_pr"] = JsonConvert.SerializeObject(unstructEvent)
            };

            // Empty subject values are left out rather than sent as empty fields.
            if (!string.IsNullOrEmpty(_userId))
            {
                eventData["uid"] = _userId;
            }
            if (!string.IsNullOrEmpty(_ipAddress))
            {
                eventData["ip"] = _ipAddress;
            }
            // Null entries are dropped, so an array holding only nulls still sends a contexts
            // object, but with an empty list.
            if (optionalContexts != null && optionalContexts.Length > 0)
            {
                eventData["co"] = JsonConvert.SerializeObject(new Dictionary<string, object>
                {
                    ["schema"] = k_ContextsSchema,
                    ["data"] = optionalContexts.Where(c => c != null).Select(ToSelfDescribing).ToList()
                });
            }

            return JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                ["schema"] = k_PayloadSchema,
                ["data"] = new[] { eventData }
            });
        }

        /// <summary>
        /// Pairs the context's schema with its data, the shape used both for the event and for each
        /// optional context.
        /// </summary>
        private static Dictionary<string, object> ToSelfDescribing(ITrackingContext context)
        {
            return new Dictionary<string, object>
            {
                ["schema"] = context.Schema,
                ["data"] = context.Data
            };
        }
    }
}
