/*
 * Builds and caches the Snowplow tracker configuration from the analytics configuration served for
 * this app type, app version and operating system. The first successful call fetches and stores
 * the result, so later calls return the same object without a request. A failed call throws and
 * caches nothing, so the next call tries again. An optional override, injected only when bound,
 * can redirect the collector endpoint or switch to a local collector.
 */
using System;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Studio.Application.Exceptions;
using Studio.Application.Mapping;
using Studio.Application.Services.Info;
using Studio.Application.Services.StudioSnowplowTracking;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Studio.Snowplow.Tracking;
using Zenject;
using StudioEnvironment = Studio.Snowplow.Tracking.Environment;

namespace Script.Services.Tracking
{
    public class TrackingConfigurationProvider : IConfigurationProvider
    {
        /// <summary>
        /// Host and port used as the collector when local micro testing is switched on in the
        /// override.
        /// </summary>
        public const string LocalSnowplowCollectorEndpoint = "localhost:9090";
        public const string SnowplowDetailsErrorMessage = "Failed to get Snowplow Configuration Details for Studio";
        
        private readonly IAnalyticsAPI _analyticsAPI;
        private readonly IAppVersionService _appVersionService;
        private readonly ISystemInfoService _systemInfoService;

        [CanBeNull]
        private readonly ITrackingOverrideConfiguration _overrideConfiguration;


        /// <summary>
        /// Null until the first successful fetch; once set, it is never replaced.
        /// </summary>
        private IConfiguration _cachedConfiguration;

        public TrackingConfigurationProvider(
            [InjectOptional] ITrackingOverrideConfiguration overrideConfiguration,
            IAppVersionService appVersionService,
            ISystemInfoService systemInfoService,
            IAnalyticsAPI analyticsAPI)
        {
            _overrideConfiguration = overrideConfiguration;
            _appVersionService = appVersionService;
            _systemInfoService = systemInfoService;
            _analyticsAPI = analyticsAPI;
        }

        public async UniTask<IConfiguration> GetConfigurationAsync()
        {
            if (_cachedConfiguration != null)
                return _cachedConfiguration;

            // Early access builds request the early access app type, and other builds request the
            // regular one.
            var appType = _appVersionService.IsEarlyAccess ? AppTypeDTO.STUDIOEA : AppTypeDTO.STUDIO;
            var appVersion = _appVersionService.AppVersion.ToString();

            var osType = _systemInfoService.OSType switch
            {
                OSType.Windows32 or OSType.Windows64 => OSTypeDTO.WINDOWS,
                OSType.Mac => OSTypeDTO.MACOS,
                OSType.Linux => OSTypeDTO.LINUX,
                _ => (OSTypeDTO?)null
            };

            // An operating system outside Windows, Mac and Linux fails the call with the details
            // message wrapping a NotSupportedException.
            if (!osType.HasValue)
                throw new ApplicationException(SnowplowDetailsErrorMessage, new NotSupportedException("Unsupported OS"));

            var osVersion = _systemInfoService.OSVersion;
            var result =
                await _analyticsAPI.GetAnalyticsConfigurationAsync(appType, appVersion, osType.Value, osVersion);

            // A non-OK response is thrown with its status code and error text before any
            // configuration is cached.
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
                throw new StudioWebServiceException(SnowplowDetailsErrorMessage, result.StatusCode, result.ErrorText);

            var trackerConfig = result.Data.SnowplowTrackerConfiguration.MapToDataModel();
            var compliantTrackingConfig = result.Data.LegoCompliantTrackingConfiguration.MapToDataModel();

            IConfiguration configuration;
            // The override is used only when it is present and enabled; otherwise the collector is
            // the server's unconsented tracking endpoint and the environment is Production.
            if (_overrideConfiguration?.Enable == true)
                configuration = HandleOverrideSettings(_overrideConfiguration, trackerConfig, compliantTrackingConfig);
            else
                configuration = new StudioTrackingConfiguration(
                    trackerConfig.ApplicationNamespace,
                    trackerConfig.ApplicationId,
                    StudioEnvironment.Production,
                    trackerConfig.UnconsentedTrackingCollectorEndpoint,
                    compliantTrackingConfig.AllowedCountriesEndpoint);

            _cachedConfiguration = configuration;
            return configuration;
        }

        private static StudioTrackingConfiguration HandleOverrideSettings(
            ITrackingOverrideConfiguration overrideConfiguration,
            SnowplowTrackerConfiguration trackerConfig,
            LEGOCompliantTrackingConfiguration compliantTrackingConfig)
        {
            // Namespace, application id and allowed countries endpoint always come from the
            // server; only the environment and the collector endpoint can be overridden.
            var environment = StudioEnvironment.Production;
            string snowplowCollectorEndpoint;

            // local microservice
            if (overrideConfiguration.EnableLocalSnowplowMicroTesting)
            {
                environment = StudioEnvironment.Local;
                snowplowCollectorEndpoint = LocalSnowplowCollectorEndpoint;
            }
            else
            {
                // A null or empty override endpoint falls back to the server's. For example, with
                // local testing off and an override endpoint set, that endpoint is used with the
                // Production environment.
                snowplowCollectorEndpoint = string.IsNullOrEmpty(overrideConfiguration.SnowplowCollectorEndpoint)
                    ? trackerConfig.UnconsentedTrackingCollectorEndpoint
                    : overrideConfiguration.SnowplowCollectorEndpoint;
            }

            return new StudioTrackingConfiguration(
                trackerConfig.ApplicationNamespace,
                trackerConfig.ApplicationId,
                environment,
                snowplowCollectorEndpoint,
                compliantTrackingConfig.AllowedCountriesEndpoint);
        }
    }
}
