// Stand-in for the game engine (UnityEngine): Application. Paths are folders on this machine, each overridable by an
// environment variable (UNITYENGINE_DATA_PATH, UNITYENGINE_PERSISTENT_DATA_PATH, UNITYENGINE_STREAMING_ASSETS_PATH,
// UNITYENGINE_TEMPORARY_CACHE_PATH); Quit signals the player loop (EngineLoop) to stop.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        OSXDashboardPlayer = 4,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20,
        PS4 = 25,
        XboxOne = 27,
        tvOS = 31,
        Switch = 32,
        Lumin = 33,
        Stadia = 34,
        CloudRendering = 35,
        GameCoreXboxSeries = 36,
        GameCoreXboxOne = 37,
        PS5 = 38,
        EmbeddedLinuxArm64 = 39,
        EmbeddedLinuxArm32 = 40,
        EmbeddedLinuxX64 = 41,
        EmbeddedLinuxX86 = 42,
        LinuxServer = 43,
        WindowsServer = 44,
        OSXServer = 45,
        VisionOS = 47
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Hindi, Unknown,
        Hungarian = Hugarian
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum ApplicationInstallMode
    {
        Unknown,
        Store,
        DeveloperBuild,
        Adhoc,
        Enterprise,
        Editor
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public enum UserAuthorization
    {
        WebCam = 1,
        Microphone = 2
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public delegate void LowMemoryCallback();

        internal static bool s_IsFocused = true;
        private static string s_ProductName;
        private static string s_CompanyName;

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Func<bool> wantsToQuit;
        public static event Action quitting;
        public static event Action unloading;
        public static event Action<bool> focusChanged;
        public static event LowMemoryCallback lowMemory;
        public static event Action<string> deepLinkActivated;

        [Obsolete("Use logMessageReceived")]
        public static void RegisterLogCallback(LogCallback handler) => logMessageReceived += handler;

        [ThreadStatic]
        private static bool t_InLogHandler;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            // A log written by a log handler is not sent to the handlers again.
            if (t_InLogHandler) return;
            t_InLogHandler = true;
            try
            {
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
                if (EngineLoop.IsMainThread) logMessageReceived?.Invoke(condition, stackTrace, type);
                else EngineLoop.Post(() => logMessageReceived?.Invoke(condition, stackTrace, type));
            }
            finally
            {
                t_InLogHandler = false;
            }
        }

        internal static void RaiseFocusChanged(bool focus) => focusChanged?.Invoke(focus);

        internal static bool AskWantsToQuit()
        {
            if (wantsToQuit == null) return true;
            foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
            {
                try
                {
                    if (!handler()) return false;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return true;
        }

        internal static void RaiseQuitting()
        {
            try
            {
                quitting?.Invoke();
                unloading?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static string Env(string name) => Environment.GetEnvironmentVariable(name);

        private static string EnsureDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
                // A path that cannot be created is still reported as the engine would.
            }
            return path.Replace('\\', '/');
        }

        public static string productName
        {
            get => s_ProductName ?? Env("UNITYENGINE_PRODUCT_NAME") ?? "Studio";
            internal set => s_ProductName = value;
        }

        public static string companyName
        {
            get => s_CompanyName ?? Env("UNITYENGINE_COMPANY_NAME") ?? "DefaultCompany";
            internal set => s_CompanyName = value;
        }

        public static string identifier => "com." + companyName + "." + productName;
        public static string version => Env("UNITYENGINE_APP_VERSION") ?? "1.0.0";
        /// <summary>
        /// A fixed string here, unlike Unity, where it reports the version of the engine the player
        /// runs on.
        /// </summary>
        public static string unityVersion => "2022.3.0f1";
        public static string buildGUID => "00000000000000000000000000000000";
        public static string cloudProjectId => string.Empty;
        public static bool genuine => true;
        public static bool genuineCheckAvailable => false;
        public static ApplicationInstallMode installMode => ApplicationInstallMode.DeveloperBuild;

        public static string dataPath => (Env("UNITYENGINE_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "Data")).Replace('\\', '/');
        public static string streamingAssetsPath => (Env("UNITYENGINE_STREAMING_ASSETS_PATH") ?? Path.Combine(dataPath, "StreamingAssets")).Replace('\\', '/');

        public static string persistentDataPath
        {
            get
            {
                var path = Env("UNITYENGINE_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    // Every platform roots the folder at ApplicationData/unity3d/company/product,
                    // so on Windows it lands under AppData/Roaming, unlike Unity players there,
                    // which use AppData/LocalLow/company/product.
                    var root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
                    if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "unity3d");
                    path = Path.Combine(root, "unity3d", companyName, productName);
                }
                return EnsureDirectory(path);
            }
        }

        public static string temporaryCachePath
        {
            get
            {
                var path = Env("UNITYENGINE_TEMPORARY_CACHE_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), companyName, productName);
                return EnsureDirectory(path);
            }
        }

        public static string consoleLogPath => Path.Combine(persistentDataPath, "Player.log").Replace('\\', '/');
        public static string absoluteURL => "file://" + dataPath;

        public static RuntimePlatform platform
        {
            get
            {
                // The player a build targets can be named (UNITYENGINE_PLATFORM=OSXPlayer), as a build for that platform reports it.
                if (Enum.TryParse(Env("UNITYENGINE_PLATFORM"), out RuntimePlatform named)) return named;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static bool isEditor => false;
        public static bool isPlaying => EngineLoop.IsStarted && !EngineLoop.HasQuit;
        public static bool isBatchMode => Environment.GetCommandLineArgs().Contains("-batchmode");
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        public static bool isFocused => s_IsFocused;
        public static bool isLoadingLevel => false;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static bool isShowingSplashScreen => false;

        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                // Only the languages listed below are mapped; any other culture, Arabic or Thai
                // for example, gives Unknown here, where Unity would name the language.
                switch (culture.TwoLetterISOLanguageName)
                {
                    case "en": return SystemLanguage.English;
                    case "de": return SystemLanguage.German;
                    case "fr": return SystemLanguage.French;
                    case "es": return SystemLanguage.Spanish;
                    case "it": return SystemLanguage.Italian;
                    case "ja": return SystemLanguage.Japanese;
                    case "ko": return SystemLanguage.Korean;
                    case "zh": return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    case "ru": return SystemLanguage.Russian;
                    case "pt": return SystemLanguage.Portuguese;
                    case "nl": return SystemLanguage.Dutch;
                    case "da": return SystemLanguage.Danish;
                    case "sv": return SystemLanguage.Swedish;
                    case "nb":
                    case "nn":
                    case "no": return SystemLanguage.Norwegian;
                    case "fi": return SystemLanguage.Finnish;
                    case "pl": return SystemLanguage.Polish;
                    case "cs": return SystemLanguage.Czech;
                    case "hu": return SystemLanguage.Hungarian;
                    case "tr": return SystemLanguage.Turkish;
                    case "uk": return SystemLanguage.Ukrainian;
                    case "el": return SystemLanguage.Greek;
                    default: return SystemLanguage.Unknown;
                }
            }
        }

        /// <summary>Whether the machine has a network interface up (NotReachable otherwise); set by the start to force a value.</summary>
        public static NetworkReachability internetReachability
        {
            get
            {
                if (s_Reachability.HasValue) return s_Reachability.Value;
                try
                {
                    // Only ReachableViaLocalAreaNetwork or NotReachable come back; the carrier
                    // value Unity reports for mobile data is never produced.
                    return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable()
                        ? NetworkReachability.ReachableViaLocalAreaNetwork
                        : NetworkReachability.NotReachable;
                }
                catch (Exception)
                {
                    return NetworkReachability.NotReachable;
                }
            }
        }

        private static NetworkReachability? s_Reachability;

        /// <summary>Lets the start (or a test) fix what internetReachability reports; null goes back to asking the machine.</summary>
        public static void SetInternetReachability(NetworkReachability? value) => s_Reachability = value;

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode) => EngineLoop.RequestQuit(exitCode);

        [Obsolete("CancelQuit is deprecated. Use the wantsToQuit event instead.")]
        public static void CancelQuit() => EngineLoop.CancelQuitRequest();

        /// <summary>
        /// Ends the player through Quit, unlike Unity, where Unload unloads the runtime but keeps
        /// the process running.
        /// </summary>
        public static void Unload() => Quit();

        /// <summary>Logs the address; one on this machine is followed as a browser would (LoopbackBrowser).</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
            LoopbackBrowser.Open(url);
        }

        public static bool CanStreamedLevelBeLoaded(int levelIndex) => levelIndex >= 0 && levelIndex < SceneManagement.SceneManager.sceneCountInBuildSettings;
        /// <summary>
        /// Any name gives true, unlike Unity, which returns false for a scene that cannot be
        /// loaded.
        /// </summary>
        public static bool CanStreamedLevelBeLoaded(string levelName) => true;

        /// <summary>
        /// Always false, and RequestUserAuthorization below completes at once without asking, so
        /// access is never granted here.
        /// </summary>
        public static bool HasUserAuthorization(UserAuthorization mode) => false;

        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        /// <summary>
        /// Always ScriptOnly, and SetStackTraceLogType below keeps nothing, unlike Unity, where Get
        /// returns what Set last stored for that log type.
        /// </summary>
        public static StackTraceLogType GetStackTraceLogType(LogType logType) => StackTraceLogType.ScriptOnly;

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType)
        {
        }

        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) => false;

        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
    }
}
