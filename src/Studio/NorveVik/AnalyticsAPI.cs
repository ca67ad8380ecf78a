/*
 * Sends tracking events as GET requests whose query carries the event code, device id, an OS code
 * and up to three string arguments. BuildTrackEventURLRequest validates the arguments and
 * assembles the URL, throwing on bad input. RequestTrackActivityAsync catches those throws and any
 * send failure, logs them, and returns an operation holding the URL (or null) and the response (or
 * default). Requests use the alternate request client, and the OS code is computed once per
 * instance and cached.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.API;
using Studio.NorveVik.Models.Analytics;
using UnityEngine;
using WebRequest = Studio.DRAVILIX.Request.WebRequest;

namespace Studio.NorveVik
{
    public class AnalyticsAPI : IAnalyticsAPI
    {
        internal const string k_MessageNullEventArgProvided = "The first argument for a tracked event cannot be null.  Pass an empty string instead.";
        internal const string k_MessageExceededAdditionalArgs = "There can be at most 2 additional arguments.";

        private readonly IAnalyticsAPISettings _apiSettings;
        private readonly RequestClient _client;

        /// <summary>
        /// Cached OS code string, null until the first URL is built.
        /// </summary>
        private string _osTypeIntStr;

        public AnalyticsAPI(IAnalyticsAPISettings apiSettings)
        {
            _client = RequestClient.AlternateClient;
            _apiSettings = apiSettings;
            PriviNexRequestDefaults.SetupDefaults();
        }

        public async UniTask<AnalyticsAPICallOperation> RequestTrackActivityAsync(int eventCode, string arg, params string[] optionalArgs)
        {
            string url;
            try
            {
                url = BuildTrackEventURLRequest(eventCode, arg, optionalArgs);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // Invalid arguments produce an operation with no URL and no response instead of
                // propagating the exception.
                return new AnalyticsAPICallOperation(null, default);
            }

            using (var webRequest = WebRequest.GetRequest(url, _client))
            {
                try
                {
                    var response = await webRequest.SendRequestAsync();
                    return new AnalyticsAPICallOperation(webRequest.RequestUri.AbsoluteUri, response);
                }
                catch (Exception e)
                {
                    Debug.Log($"AnalyticsAPI.RequestTrackActivityAsync failed for: EventCode: {eventCode}, Arg: {arg}, OptionalArgs: {optionalArgs}");
                    Debug.LogException(e);
                    // A send failure still reports the URL that was attempted.
                    return new AnalyticsAPICallOperation(webRequest.RequestUri.AbsoluteUri, default);
                }
            }
        }

        // MARK: Private Methods

        internal string GetOSType()
        {
            // Codes are 100 for 64-bit Windows and 200 for 32-bit Windows (player or editor), and
            // 300 for every other platform.
            var osType = 0;
            if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer || UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
            {
                var is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
                osType = is64BitOperatingSystem ? 100 : 200;
            }
            else
            {
                osType = 300;
            }
            
            return osType.ToString();
        }

        internal string BuildTrackEventURLRequest(int eventCode, string arg, params string[] args)
        {
            if (_osTypeIntStr == null)
            {
                _osTypeIntStr = GetOSType();
            }

            if (arg == null)
            {
                throw new ArgumentNullException(k_MessageNullEventArgProvided);
            }

            if (args != null && args.Length > 2)
            {
                throw new ArgumentException($"{k_MessageExceededAdditionalArgs} {args.Length} were provided.");
            }

            // arg1 always carries the OS code and arg2 the caller's first argument, so optional
            // arguments start at arg3.
            var paramDictionary = new Dictionary<string, string>
            {
                { "type", eventCode.ToString() },
                { "mid", SystemInfo.deviceUniqueIdentifier },
                { "pageid", "" },
                { "arg1", _osTypeIntStr },
                { "arg2", arg }
            };
            
            // Always override the blsession parameter so we don't send the login session.
            paramDictionary["blsession"] = "off";

            // When args is null, comparing with the null length is false and the loop is skipped.
            // An empty or null entry stops the loop: { "x", "" } sends only arg3=x, and { "", "y"
            // } sends neither.
            for (int i = 0; i < args?.Length; ++i)
            {
                if (string.IsNullOrEmpty(args[i]))
                {
                    break;
                }

                // Index 0 maps to arg3 and index 1 to arg4.
                var argKey = (i + 3).ToString();
                paramDictionary[$"arg{argKey}"] = args[i];
            }

            return UrlHelper.AddQueryParamsToURL(_apiSettings.BaseUrl, paramDictionary);
        }
    }
}
