/*
 * Reports whether the status server is online and caches the answer. IsServerOnlineAsync returns
 * the last result while fewer than OnlineDelayCheckSeconds have passed since the last check;
 * otherwise it runs CheckOnlineStatusAsync. That check returns false with no network. Otherwise it
 * sends a GET to BaseUrl with a 7-second timeout and reports online only for a success code with
 * the body exactly "on". Every failure yields false.
 */
using System;
using System.Net.Http;
using Cysharp.Threading.Tasks;
using UnityEngine;
using WebRequest = Studio.DRAVILIX.Request.WebRequest;

namespace Studio.NorveVik
{
    public class StudioServerStatusAPI : IStudioServerStatusAPI
    {
        private const int k_TimeoutInSeconds = 7;
        private readonly IStudioServerStatusAPISettings _apiSettings;
        private bool _isOnline = true;
        /// <summary>
        /// Negative infinity makes the first call always check. With a 60-second delay and a check
        /// at 10 s, a call at 50 s returns the cached value and a call at 75 s checks again.
        /// </summary>
        private float _lastCheckTime = float.NegativeInfinity;

        public StudioServerStatusAPI(IStudioServerStatusAPISettings apiSettings)
        {
            _apiSettings = apiSettings;
            PriviNexRequestDefaults.SetupDefaults();
        }

        public async UniTask<bool> IsServerOnlineAsync()
        {
            if (Time.realtimeSinceStartup - _lastCheckTime < _apiSettings.OnlineDelayCheckSeconds)
            {
                return _isOnline;
            }

            // The time is recorded before awaiting, so calls made during a running check get the
            // previous value. Before the first check finishes that value is true.
            _lastCheckTime = Time.realtimeSinceStartup;

            var result = await CheckOnlineStatusAsync();
            _isOnline = result;
            return _isOnline;
        }

        public async UniTask<bool> CheckOnlineStatusAsync()
        {
            // If there is no internet connection, no need to send out a request.
            if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
            {
                Debug.Log("No internet connection detected. Cannot check server status.");
                return false;
            }

            // Send out request.
            using var request = WebRequest.GetRequest(_apiSettings.BaseUrl);
            try
            {
                request.TimeoutInSeconds = k_TimeoutInSeconds;
                var result = await request.SendRequestForStringAsync();
                // Equals is an ordinal, case-sensitive comparison, so "On" or "on" with a trailing
                // newline gives false.
                return result.HadSuccessCode && result.Data.Equals("on");
            }
            catch (TimeoutException e)
            {
                // A primary timeout is logged only when the secondary URL answers with success.
                // The result is false either way.
                if (await CheckSecondaryOnlineStatusAsync())
                {
                    Debug.LogException(e);
                }
            }
            catch (HttpRequestException)
            {
                // The HttpRequestException itself is not logged; a StudioSeverException with a
                // fixed message is logged in its place.
                Debug.LogException(new StudioSeverException("BL status Server is Down"));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return false;
        }

        private async UniTask<bool> CheckSecondaryOnlineStatusAsync()
        {
            using var request = WebRequest.GetRequest(_apiSettings.SecondaryBaseUrl);
            try
            {
                request.TimeoutInSeconds = k_TimeoutInSeconds;
                var result = await request.SendRequestForStringAsync();
                return result.HadSuccessCode;
            }
            catch
            {
                // Any failure of the secondary probe, including its timeout, counts as offline.
                return false;
            }
        }
    }

    public class StudioSeverException : Exception
    {
        public StudioSeverException() { }

        public StudioSeverException(string message) : base(message) { }
    }
}
