/*
 * Declares the analytics reporting surface: one service that turns launches, logins, uploads,
 * renders, feature use, crashes, exceptions and Unity log output into reported events, plus a
 * generic event shape that carries a tracking code, a name and a payload.
 */
using UnityEngine;

namespace Script.PriviNex.Analytics
{
    public interface IStudioAnalyticsService
    {
        bool IsReportLaunch { get; set; }
        void Terminate();
        /// <summary>
        /// The parameters match Unity's log callback signature (message, stack trace, LogType), so
        /// this method can be subscribed to Application.logMessageReceived.
        /// </summary>
        void HandleLogEvent(string logString, string stackTrace, LogType type);
        void ReportCrashEvent(string crashLogString, string studioVersion = null);
        void ReportLogIn(bool isSuccess = true);
        void ReportUploadMoc(bool isSuccess = true);
        void ReportBuildTogetherHost(string eventDescription);
        void ReportSculpture(string arg);
        void ReportFeatureUsage(string featureName, string featureAction = null);
        void ReportLaunch(string launchDetails);
        void ReportRenderImage(string renderStats, string renderSettings = null, string animationSettings = null);
        void ReportAnalyticsEvent(IAnalyticsEvent eventData);
        void SendExceptionLog(string message);
        void LogAction(string actionName);
    }

    public interface IAnalyticsEvent
    {
        /// <summary>
        /// The named placeholders match the three properties below, so one structured log call can
        /// print any event.
        /// </summary>
        public const string LogTemplate = "Analytics event {EventName}, {EventCode}, {EventPayload}";

        EventCodeForTracking EventCode { get; }

        string EventName { get; }

        object EventPayload { get; }
    }
}
