/*
 * Collects Unity log messages into a small in-memory buffer and an appended log file, keeps a
 * short history of user actions and process memory in PlayerPrefs, and forwards analytics events
 * to IAnalyticsAPI as fire-and-forget requests. Zenject builds it, calls Init through method
 * injection, and then calls Initialize. Initialize resolves the version string, reports a crash
 * from the previous session, opens the file stream and subscribes HandleLogEvent. Terminate and
 * Dispose unsubscribe the handler. In the editor, Initialize returns before any of the crash, file
 * or logging work.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Script.PriviNex.Analytics;
using Studio.NorveVik.API;
using Studio.NorveVik.Models.Analytics;
using Studio.Application.Configuration.Path;
using UnityEngine;
using Studio.Application.Services;
using Zenject;
using Debug = UnityEngine.Debug;
using Path = System.IO.Path;

// ReSharper disable PossiblyMistakenUseOfCachedApplicationDataDirectory - CachedApplicationDataDirectory is being wrapped, unsure why?

namespace Script.PriviNex.Analytics
{
    public class EventTrackingHelper : IInitializable, IDisposable, IStudioAnalyticsService
    {
        /// <summary>
        /// File name only; the constructor joins it with the directory passed in to form
        /// _logFilePath.
        /// </summary>
        public static readonly string LogFile = "Prev_Player.log";
        private readonly string _logFileDirectory;
        private readonly string _logFilePath;
        /// <summary>
        /// LogAction dequeues when the count exceeds 20 and then enqueues, so the queue holds at
        /// most 21 action names.
        /// </summary>
        private readonly Queue<string> _actionHistoryQueue = new Queue<string>();

        private Studio.Application.Services.IStudioVersionInfoService _studioVersionInfoService;

        private LazyInject<IAnalyticsAPI> _analyticsAPI;
        private Preferences _preferences;
        private FileStream _fileStream;

        private Stopwatch _sw;
        private string _studioVersion = "";
        /// <summary>
        /// Starting at double.MinValue makes the gap in HandleLogEvent huge, so the first non-Log
        /// message passes the 30-second check.
        /// </summary>
        private double _lastSendTimeInSecond = double.MinValue;
        /// <summary>
        /// Locked in HandleLogEvent because that handler is attached to logMessageReceivedThreaded,
        /// which may be raised from any thread; like the action queue, it holds at most 31 entries.
        /// </summary>
        private readonly Queue<string> logQueue = new Queue<string>();

        /// <param name="cachedApplicationDataDirectory">Not really a CachedApplicationDataDirectory, but is cached in PathSetter.</param>
        public EventTrackingHelper(
            StudioPath.CachedApplicationDataDirectory cachedApplicationDataDirectory)
        {
            // Instance points to the most recently constructed helper until Dispose sets it back
            // to null.
            Instance = this;
            _logFileDirectory = cachedApplicationDataDirectory.Path;
            _logFilePath = Path.Combine(_logFileDirectory, LogFile);
        }

        public static EventTrackingHelper Instance { get; private set; }
        public bool IsReportLaunch { get; set; }

        public void Terminate()
        {
            // The stream is only opened by Initialize outside the editor, and opening can fail, so
            // it may still be null here.
            _fileStream?.Close();
            Application.logMessageReceivedThreaded -= HandleLogEvent;
        }

        public void HandleLogEvent(string logString, string stackTrace, LogType type)
        {
            string newLog = type + ": " + logString;
            // For example, an Error "boom" with stack "at X" becomes "Error: boom\r\nat X\r\n",
            // while an empty stack gives just "Error: boom\r\n".
            newLog += stackTrace != "" ? "\r\n" + stackTrace + "\r\n" : "\r\n";

            lock (logQueue)
            {
            if (logQueue.Count > 30) logQueue.Dequeue();
            logQueue.Enqueue(newLog);
            if (_fileStream != null)
            {
                string content = $"[{DateTime.Now:HH:mm:ss}] {newLog}";
                var contentBytes = Encoding.UTF8.GetBytes(content);
                _fileStream.Write(contentBytes, 0, contentBytes.Length);
                // Flushing after every entry keeps the file current, so lines written before an
                // abrupt exit are already on disk.
                _fileStream.Flush();
            }

            // Plain Log messages stop here; warnings, errors, asserts and exceptions go on to the
            // throttle below.
            if (type == LogType.Log) return;

            // Clears the buffer at most once per 30 seconds of stopwatch time: if the last clear
            // was at 10 s, a warning at 35 s returns here, while one at 41 s clears the queue.
            if (_sw.Elapsed.TotalSeconds - _lastSendTimeInSecond < 30) return;

            _lastSendTimeInSecond = _sw.Elapsed.TotalSeconds;

            logQueue.Clear();
            }
        }

        /// <summary>
        /// Track Crashes.
        /// </summary>
        /// <param name="crashReport"></param>
        /// <param name="studioVersion"></param>
        public void ReportCrashEvent(string crashReport, string studioVersion = null)
        {
            // Forget runs the UniTask without awaiting it, so callers never block on the network
            // request.
            _analyticsAPI.Value.RequestTrackActivityAsync(
                    (int)EventCodeForTracking.AppCrash,
                    crashReport,
                    studioVersion)
                .Forget();
        }

        /// <summary>
        /// Track Login/Signed In.
        /// </summary>
        public void ReportLogIn(bool isSuccess = true)
        {
            _analyticsAPI.Value.RequestTrackActivityAsync(
                    (int)EventCodeForTracking.UserLoggedIn,
                    SystemInfo.operatingSystem,
                    _studioVersion,
                    isSuccess.ToString())
                .Forget();
        }

        public void ReportBuildTogetherHost(string eventDescription)
        {
            _analyticsAPI.Value.RequestTrackActivityAsync(
                    (int)EventCodeForTracking.StartBuildTogetherSession,
                    SystemInfo.operatingSystem,
                    _studioVersion,
                    eventDescription)
                .Forget();
        }

        /// <summary>
        /// Track Upload MOC Attempt.
        /// </summary>
        /// <param name="isSuccess"></param>
        public void ReportUploadMoc(bool isSuccess = true)
        {
            _analyticsAPI.Value.RequestTrackActivityAsync(
                    (int)EventCodeForTracking.BLInsUploadAttempt,
                    SystemInfo.operatingSystem,
                    _studioVersion,
                    isSuccess.ToString())
                .Forget();
        }

        /// <summary>
        /// Track Featured Usage Frequency.
        /// </summary>
        /// <param name="featureName"></param>
        /// <param name="featureAction"></param>
        public void ReportFeatureUsage(string featureName, string featureAction = null)
        {
            // Unlike the other feature reports, this one sends the version first and no OS string;
            // ReportAnalyticsEvent uses the same layout for FeatureUsage events.
            _analyticsAPI.Value.RequestTrackActivityAsync(
                    (int)EventCodeForTracking.FeatureUsage,
                    _studioVersion,
                    featureName,
                    featureAction)
                .Forget();
        }

        /// <summary>
        /// Track Studio Launch.
        /// 1. first launch
        /// 2. Last launch details (if Studio crash last time)
        /// </summary>
        public void ReportLaunch(string launchDetails)
        {
            _analyticsAPI.Value.RequestTrackActivityAsync(
                    (int)EventCodeForTracking.AppLaunched,
                    launchDetails)
                .Forget();
        }

        /// <summary>
        /// Track Render Metaverse: Render Image button.
        /// </summary>
        public void ReportRenderImage(string renderStats, string renderSettings = null, string animationSettings = null)
        {
            _analyticsAPI.Value.RequestTrackActivityAsync(
                    (int)EventCodeForTracking.EnvironmentRenderImage,
                    renderStats,
                    renderSettings,
                    animationSettings)
                .Forget();
        }

        /// <summary>
        /// Track Submit Sculpture to Reference Gallery
        /// </summary>
        /// <param name="arg"></param>
        public void ReportSculpture(string arg)
        {
            _analyticsAPI.Value.RequestTrackActivityAsync(
                    (int)EventCodeForTracking.StudioSendSculpture,
                    SystemInfo.operatingSystem,
                    _studioVersion,
                    arg)
                .Forget();
        }

        public void SendExceptionLog(string message)
        {
            _analyticsAPI.Value.RequestTrackActivityAsync(
                    (int)EventCodeForTracking.AppExceptionLog,
                    message)
                .Forget();
        }

        public void ReportAnalyticsEvent(IAnalyticsEvent eventData)
        {
            var eventCode = eventData.EventCode;
            // Builds [version, name, json] for FeatureUsage events and [name, json] for others,
            // with json omitted when the payload is null. The first element goes in as its own
            // argument and the rest as an array; for example, name "X" with payload {a:1} gives
            // "X" plus ["{\"a\":1}"].
            var activityValues = new List<string>();
            if (eventCode is EventCodeForTracking.FeatureUsage)
            {
                activityValues.Add(_studioVersion);
            }

            activityValues.Add(eventData.EventName);
            var payload = eventData.EventPayload;
            if (payload != null)
            {
                activityValues.Add(JsonConvert.SerializeObject(payload));
            }
            _analyticsAPI.Value.RequestTrackActivityAsync(
                (int)eventCode,
                activityValues[0],
                activityValues.Skip(1).ToArray());
        }

        //store the action in local and send when crash ? 
        public void LogAction(string actionName)
        {
            if (_actionHistoryQueue.Count > 20) _actionHistoryQueue.Dequeue();
            _actionHistoryQueue.Enqueue(actionName);
            StoreActionHistory();
        }

        private void StoreActionHistory()
        {
            // Reverse stores the newest action first, and the list is saved on every LogAction so
            // it remains after a crash.
            PlayerPrefs.SetString("ActionHistory", string.Join(",", _actionHistoryQueue.Reverse().ToArray()));

            var process = Process.GetCurrentProcess();
            process.Refresh();
            // Integer division turns bytes into whole MiB; for example, 157286400 bytes becomes
            // 150.
            var workingSetMemory = (process.WorkingSet64 / 1024) / 1024;
            PlayerPrefs.SetString("Debug_MemoryUsage", workingSetMemory.ToString());
        }

        public void DebugLogAction()
        {
            Debug.Log(string.Join(",", _actionHistoryQueue.Reverse().ToArray()));
        }

        private string LoadPrevActionHistory()
        {
            return PlayerPrefs.GetString("ActionHistory");
        }

        private string LoadPrevMemoryUsageHistory()
        {
            return PlayerPrefs.GetString("Debug_MemoryUsage");
        }

        /// <summary>
        /// Zenject calls this after the constructor and before Initialize, so the dependencies are
        /// set before Initialize uses them.
        /// </summary>
        [Inject]
        public void Init(LazyInject<IAnalyticsAPI> analyticsAPI, Preferences preferences, Studio.Application.Services.IStudioVersionInfoService studioVersionInfoService)
        {
            _analyticsAPI = analyticsAPI;
            _preferences = preferences;
            _studioVersionInfoService = studioVersionInfoService;
        }

        public void Initialize()
        {
            var version = _studioVersionInfoService.ClientVersionInfo;
            // If no client version info is available, a fixed text is sent as the version in later
            // reports.
            _studioVersion = version?.version.ToString() ?? "Local Studio Version File Not Found";
            // In the editor nothing is opened or subscribed, so no log file is written and no
            // crash report is sent.
            if (Application.isEditor)
            {
                // mute all function when running in editor
                return;
            }
            else
            {
                //user crashed, due to app crash
                if (_preferences.BelleMexConfig.IsCrashed &&
                    Process.GetProcessesByName("Studio").Length == 1 &&
                    File.Exists(_logFilePath))
                {
                    // The crash report needs three things: the IsCrashed flag is set, exactly one
                    // process named "Studio" is running, and an earlier log file exists. It reads
                    // the PlayerPrefs saved in the previous session, so it must run before
                    // LogAction in this session overwrites them.
                    var crashLog =
                        $"App Crash: Mem: {LoadPrevMemoryUsageHistory()}, {LoadPrevActionHistory()}";
                    ReportCrashEvent(crashLog, _studioVersion);
                }

                if (_logFilePath != null)
                {
                    try
                    {
                        // CreateDirectory does nothing if the folder exists, and Append creates
                        // the file when it is missing. If either call fails, the exception is
                        // logged and _fileStream stays null, so HandleLogEvent skips writing to
                        // the file.
                        Directory.CreateDirectory(_logFileDirectory);
                        _fileStream = File.Open(_logFilePath, FileMode.Append, FileAccess.Write);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }

                // The stopwatch is created before subscribing because HandleLogEvent reads
                // _sw.Elapsed for every non-Log message.
                _sw = new System.Diagnostics.Stopwatch();
                Application.logMessageReceivedThreaded += HandleLogEvent;
                // This message goes through HandleLogEvent, so it is the first line written to the
                // file in this session.
                Debug.Log("Start!\r\n");
            }
        }

        public void Dispose()
        {
            // Only Terminate closes the file stream; this method clears the static instance and
            // detaches the log handler.
            Instance = null;
            Application.logMessageReceivedThreaded -= HandleLogEvent;
        }
    }
}
