/*
 * Forwards application signals to the Snowplow tracker once a remote analytics configuration has
 * loaded. Initialize subscribes to every signal type any mapper declares and starts fetching the
 * configuration in the background. When a signal fires, each mapper registered for its exact type
 * tries to turn it into a tracking context, and each result waits for the configuration before
 * being tracked. Only event names the configuration enables are sent, together with the contexts
 * gathered from all enrichers. Dispose unsubscribes, cancels a pending fetch and disposes the
 * tracker if it is disposable.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Threading;
using Studio.Application.Mapping.StudioSnowplowTracking;
using Studio.Application.Mapping;
using Studio.Application.Preferences;
using Studio.Application.Services.Info;
using Studio.Application.Services.StudioSnowplowTracking.Enricher;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Application.Exceptions;
using Studio.Application.Signals;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Studio.Snowplow.Tracking;
using UnityEngine;
using Zenject;
using StudioEnvironment = Studio.Snowplow.Tracking.Environment;

namespace Script.Services.Tracking
{
    public class LEGOSnowplowTrackingService : IInitializable, IDisposable
    {
        public const string FailedAnalyticsConfigurationMessage = "Failed to get Analytics Configuration.";
        public const string FailedToTrackEventMessageTemplate = "Failed to track event: {0}";
            
        private readonly IAnalyticsAPI _analyticsAPI;
        private readonly IAppVersionService _appVersionService;
        /// <summary>
        /// Holds the names of events the configuration enabled; it is filled during initialization
        /// and checked before each track.
        /// </summary>
        private readonly HashSet<string> _enabledTrackingEventNames = new HashSet<string>();
        private readonly List<ITrackingContextEnricher> _contextEnrichers;
        private readonly CancellationTokenSource _initializationCancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Completed once by initialization, with true on success or false on failure; mapped
        /// signals await it, so events fired before the configuration arrives are held rather than
        /// dropped.
        /// </summary>
        private readonly UniTaskCompletionSource<bool> _initializationTask = new UniTaskCompletionSource<bool>();
        private readonly IStoredUserInfoPreference _storedUserInfoPreference;
        private readonly SignalBus _signalBus;
        private readonly List<ISignalToTrackingContextMapper> _signalMappers;

        private readonly Dictionary<Type, List<ISignalToTrackingContextMapper>> _typeToSignalMappers =
            new Dictionary<Type, List<ISignalToTrackingContextMapper>>();

        private readonly ISystemInfoService _systemInfoService;
        private readonly ITracking _tracking;
        /// <summary>
        /// Written only by initialization before the completion source is set, and read only after
        /// awaiting it.
        /// </summary>
        private bool _isEnabled;

        public LEGOSnowplowTrackingService(
            IAnalyticsAPI analyticsAPI,
            IAppVersionService appVersionService,
            ISystemInfoService systemInfoService,
            ITracking tracking,
            List<ISignalToTrackingContextMapper> signalMappers,
            List<ITrackingContextEnricher> contextEnrichers,
            IStoredUserInfoPreference storedUserInfoPreference,
            SignalBus signalBus)
        {
            _analyticsAPI = analyticsAPI;
            _appVersionService = appVersionService;
            _systemInfoService = systemInfoService;
            _tracking = tracking;
            _signalMappers = signalMappers;
            _contextEnrichers = contextEnrichers;
            _storedUserInfoPreference = storedUserInfoPreference;
            _signalBus = signalBus;
        }

        public void Dispose()
        {
            // Only subscribed signal types are keys of this map, so each Unsubscribe matches an
            // earlier Subscribe.
            foreach (var type in _typeToSignalMappers.Keys)
            {
                _signalBus.Unsubscribe(type, OnSignalFired);
            }
            _initializationCancellationTokenSource?.Cancel();
            _initializationCancellationTokenSource?.Dispose();

            if (_tracking is IDisposable disposableTracking)
                disposableTracking.Dispose();
        }

        public void Initialize()
        {
            SubscribeToMappedSignals(_signalMappers, _typeToSignalMappers);
            InitializeTrackerAsync(_initializationCancellationTokenSource.Token).Forget();
        }

        private void SubscribeToMappedSignals(List<ISignalToTrackingContextMapper> signalMappers, Dictionary<Type, List<ISignalToTrackingContextMapper>> typeToSignalToContextMap)
        {
            if (signalMappers == null || signalMappers.Count == 0)
                return;

            foreach (var signalMapper in signalMappers)
            {
                foreach (var signalType in signalMapper.MappableSignals)
                {
                    // The bus subscription is made only the first time a signal type is seen, so
                    // several mappers sharing a type cause one OnSignalFired per signal, which
                    // then runs all of them.
                    if (!typeToSignalToContextMap.TryGetValue(signalType, out var mappers))
                    {
                        mappers = new List<ISignalToTrackingContextMapper>();
                        typeToSignalToContextMap[signalType] = mappers;
                        _signalBus.Subscribe(signalType, OnSignalFired);
                    }
                    mappers.Add(signalMapper);

                }
            }
        }

        private void OnSignalFired(object signal)
        {
            // The lookup uses the exact runtime type, so a signal only reaches mappers that listed
            // its own type.
            var signalType = signal.GetType();
            if (!_typeToSignalMappers.TryGetValue(signalType, out var mappers))
                return;
            
            foreach (var mapper in mappers)
            {
                if (mapper.TryMap(signal,out var mappedContext))
                {
                    // A mapper that accepts a signal but yields a null context is logged as an
                    // error, and nothing is tracked for it.
                    if (mappedContext == null)
                        Debug.LogError(new ApplicationException($"Failed to map signal {signal.GetType()}"));
                    else
                        AwaitInitialization(() =>
                        {
                            FilterAndTrack(mappedContext);
                        }).Forget();

                }
            }
          
        }

        private async UniTask<AnalyticsConfiguration> GetAnalyticsConfigurationAsync(CancellationToken cancellationToken)
        {
            var appType = _appVersionService.IsEarlyAccess ? AppTypeDTO.STUDIOEA : AppTypeDTO.STUDIO;
            var appVersion = _appVersionService.AppVersion.ToString();
            // Operating systems other than 32- or 64-bit Windows, Mac and Linux map to null and
            // abort the request.
            var osType = _systemInfoService.OSType switch
            {
                OSType.Windows32 or OSType.Windows64 => OSTypeDTO.WINDOWS,
                OSType.Mac => OSTypeDTO.MACOS,
                OSType.Linux => OSTypeDTO.LINUX,
                _ => (OSTypeDTO?)null
            };

            if (!osType.HasValue)
                throw new NotSupportedException("Unsupported OS");

            var osVersion = _systemInfoService.OSVersion;
            var result =
                await _analyticsAPI.GetAnalyticsConfigurationAsync(appType, appVersion, osType.Value, osVersion, cancellationToken);

            // Any status other than OK becomes an exception, which InitializeTrackerAsync catches
            // and logs.
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
                throw new StudioWebServiceException(FailedAnalyticsConfigurationMessage, result.StatusCode, result.ErrorText);

            return result.Data.MapToDataModel();
        }

        private void FilterAndTrack(ITrackingContext trackingEvent)
        {
            try
            {
                // Events whose name the configuration did not enable are skipped without logging.
                if (!_enabledTrackingEventNames.Contains(trackingEvent.Name))
                    return;

                var contexts = new List<ITrackingContext>();
                foreach (var enricher in _contextEnrichers)
                {
                    var contextsFromEnricher = enricher.GetAdditionalContexts(trackingEvent);
                    contexts.AddRange(contextsFromEnricher);
                }

                // Enricher contexts are attached in enricher order. Any exception here, including
                // one from an enricher, is logged with the event name and not rethrown.
                _tracking.Track(trackingEvent, contexts.ToArray());
            }
            catch (Exception ex)
            {
                Debug.LogException(new ApplicationException(string.Format(FailedToTrackEventMessageTemplate,trackingEvent.Name), ex));
            }
        }
        
        private async UniTask InitializeTrackerAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                var configuration = await GetAnalyticsConfigurationAsync(cancellationToken);

                // A globally disabled configuration completes initialization without recording any
                // event names, so every later event is ignored.
                if (!configuration.IsEnabled)
                {
                    _isEnabled = false;
                    _initializationTask.TrySetResult(true);
                    return;
                }

                foreach (var eventConfig in configuration.AnalyticsEventConfigurations)
                {
                    if (eventConfig.IsEnabled)
                        _enabledTrackingEventNames.Add(eventConfig.Name);
                }

                // Tracking stays off even with an enabled configuration when no individual event
                // is enabled.
                _isEnabled = _enabledTrackingEventNames.Count > 0;

                if (_isEnabled)
                {
                    // A missing or whitespace-only client IP is passed as null, and the tracker
                    // subject is set only when tracking is enabled.
                    var ipAddress = !string.IsNullOrWhiteSpace(configuration.ClientIpAddress) ? configuration.ClientIpAddress : null;
                    _tracking.SetSubject(_storedUserInfoPreference.Id.Value, ipAddress);
                }

                _initializationTask.TrySetResult(true);
            }
            catch (Exception ex)
            {
                // we don't want to stop studio if this initialization fails so catch and log this exception
                Debug.LogException(ex);
                _isEnabled = false;
                _initializationTask.TrySetResult(false);
            }
        }

        private async UniTask AwaitInitialization(Action callback)
        {
            await _initializationTask.Task;
            // After a failed or disabled initialization the callback is dropped, so held events
            // are discarded rather than retried.
            if (_isEnabled)
            {
                callback?.Invoke();
            }
        }
    }
}
