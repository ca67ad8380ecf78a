// Stand-in for the game engine (UnityEngine): screen, displays, quality levels, cursor and system
// information. They keep what is set; the screen size can be set by the start (no window is shown).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3,
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;

        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public int refreshRate { get; set; }

        public RefreshRate refreshRateRatio
        {
            get { return new RefreshRate { numerator = (uint)refreshRate, denominator = 1 }; }
            set { refreshRate = (int)Math.Round(value.value); }
        }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public static class Screen
    {
        private static int s_width = 1920;
        private static int s_height = 1080;
        private static FullScreenMode s_mode = FullScreenMode.Windowed;

        /// <summary>
        /// Unity's Screen.width and height are read-only and follow the window. Here they can be
        /// assigned, which changes what currentResolution, safeArea and Display report.
        /// </summary>
        public static int width
        {
            get { return s_width; }
            set { s_width = value; }
        }

        public static int height
        {
            get { return s_height; }
            set { s_height = value; }
        }

        public static float dpi { get; set; } = 96f;

        public static bool fullScreen
        {
            get { return s_mode != FullScreenMode.Windowed; }
            set { s_mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        public static FullScreenMode fullScreenMode
        {
            get { return s_mode; }
            set { s_mode = value; }
        }

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static int sleepTimeout { get; set; } = -2;

        public static Rect safeArea => new Rect(0f, 0f, s_width, s_height);

        public static Resolution currentResolution => new Resolution { width = s_width, height = s_height, refreshRate = 60 };

        /// <summary>
        /// Returns a fixed set of sizes at 60 Hz, plus the current size inserted in order of area
        /// when it is not among them; for example, 1024 x 768 would go first. Unity lists the modes
        /// the monitor supports.
        /// </summary>
        public static Resolution[] resolutions
        {
            get
            {
                var sizes = new[] { new[] { 1280, 720 }, new[] { 1600, 900 }, new[] { 1920, 1080 }, new[] { 2560, 1440 }, new[] { 3840, 2160 } };
                var list = new List<Resolution>();
                foreach (var s in sizes)
                {
                    list.Add(new Resolution { width = s[0], height = s[1], refreshRate = 60 });
                }
                if (!list.Exists(r => r.width == s_width && r.height == s_height))
                {
                    list.Add(currentResolution);
                    list.Sort((a, b) => (a.width * a.height).CompareTo(b.width * b.height));
                }
                return list.ToArray();
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        /// <summary>
        /// The preferred refresh rate is dropped here, unlike in Unity, which requests it when
        /// switching mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            SetResolution(width, height, fullscreen);
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            s_width = width;
            s_height = height;
            s_mode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            SetResolution(width, height, fullscreenMode);
        }
    }

    public class Display
    {
        private static Display[] s_displays;

        public static Display main => displays[0];

        public static Display[] displays => s_displays ?? (s_displays = new[] { new Display() });

        public int systemWidth => Screen.currentResolution.width;

        public int systemHeight => Screen.currentResolution.height;

        public int renderingWidth => Screen.width;

        public int renderingHeight => Screen.height;

        public bool active => true;

        public void Activate()
        {
        }

        public void SetRenderingResolution(int w, int h)
        {
            Screen.SetResolution(w, h, Screen.fullScreenMode);
        }
    }

    public static class QualitySettings
    {
        private static string[] s_names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static int s_level = 5;

        public static string[] names => (string[])s_names.Clone();

        public static int vSyncCount { get; set; } = 1;

        public static int antiAliasing { get; set; }

        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;

        public static float shadowDistance { get; set; } = 150f;

        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;

        public static int pixelLightCount { get; set; } = 4;

        public static float lodBias { get; set; } = 2f;

        public static int maximumLODLevel { get; set; }

        public static bool realtimeReflectionProbes { get; set; } = true;

        public static bool softParticles { get; set; }

        public static int globalTextureMipmapLimit { get; set; }

        public static int masterTextureLimit
        {
            get { return globalTextureMipmapLimit; }
            set { globalTextureMipmapLimit = value; }
        }

        /// <summary>
        /// Always Linear here. In Unity it follows the project's color space setting.
        /// </summary>
        public static ColorSpace activeColorSpace => ColorSpace.Linear;

        public static ColorSpace desiredColorSpace => ColorSpace.Linear;

        public static RenderPipelineAsset renderPipeline { get; set; }

        public static int GetQualityLevel()
        {
            return s_level;
        }

        public static void SetQualityLevel(int index)
        {
            SetQualityLevel(index, true);
        }

        /// <summary>
        /// Only the index is stored, clamped to the six names, and applyExpensiveChanges is
        /// ignored. Unity also applies that level's settings, which the properties here don't
        /// follow.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_level = Math.Max(0, Math.Min(s_names.Length - 1, index));
        }

        public static void IncreaseLevel(bool applyExpensiveChanges = false)
        {
            SetQualityLevel(s_level + 1, applyExpensiveChanges);
        }

        public static void DecreaseLevel(bool applyExpensiveChanges = false)
        {
            SetQualityLevel(s_level - 1, applyExpensiveChanges);
        }
    }

    public enum AnisotropicFiltering
    {
        Disable = 0,
        Enable = 1,
        ForceEnable = 2,
    }

    public enum ShadowQuality
    {
        Disable = 0,
        HardOnly = 1,
        All = 2,
    }

    public enum ColorSpace
    {
        Uninitialized = -1,
        Gamma = 0,
        Linear = 1,
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1,
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2,
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }

        // The cursor image last set (kept; nothing is shown).
        internal static Texture2D CurrentTexture { get; private set; }

        internal static Vector2 CurrentHotspot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            CurrentTexture = texture;
            CurrentHotspot = hotspot;
        }
    }

    public enum OperatingSystemFamily
    {
        Other = 0,
        MacOSX = 1,
        Windows = 2,
        Linux = 3,
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3,
    }

    // Facts of this machine where .NET knows them; graphics facts describe "no GPU".
    public static class SystemInfo
    {
        private static string s_deviceId;

        public const string unsupportedIdentifier = "n/a";

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_deviceId == null)
                {
                    var source = Environment.MachineName + "/" + Environment.UserName;
                    foreach (var path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                    {
                        try
                        {
                            if (System.IO.File.Exists(path))
                            {
                                source = System.IO.File.ReadAllText(path).Trim();
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    using (var sha = System.Security.Cryptography.SHA1.Create())
                    {
                        var hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(source));
                        s_deviceId = BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
                    }
                }
                return s_deviceId;
            }
        }

        public static string deviceName => Environment.MachineName;

        public static string deviceModel => "PC";

        public static DeviceType deviceType => DeviceType.Desktop;

        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;

        public static OperatingSystemFamily operatingSystemFamily
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    return OperatingSystemFamily.Windows;
                }
                if (OperatingSystem.IsMacOS())
                {
                    return OperatingSystemFamily.MacOSX;
                }
                return OperatingSystem.IsLinux() ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;
            }
        }

        public static int processorCount => Environment.ProcessorCount;

        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();

        public static int processorFrequency => 0;

        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        public static string graphicsDeviceName => "Null Device";

        public static string graphicsDeviceVendor => "None";

        public static int graphicsDeviceID => 0;

        public static int graphicsDeviceVendorID => 0;

        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";

        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;

        public static int graphicsMemorySize => 0;

        public static int graphicsShaderLevel => 50;

        public static bool graphicsMultiThreaded => false;

        public static int maxTextureSize => 16384;

        public static bool supportsComputeShaders => false;

        public static bool supportsInstancing => false;

        public static int supportedRenderTargetCount => 8;

        /// <summary>
        /// Every format is reported as supported here, even with the null device. Unity answers
        /// according to the GPU.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            return true;
        }

        public static bool SupportsTextureFormat(TextureFormat format)
        {
            return true;
        }
    }
}

namespace UnityEngine.Device
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => UnityEngine.SystemInfo.deviceUniqueIdentifier;

        public static string deviceModel => UnityEngine.SystemInfo.deviceModel;

        public static string deviceName => UnityEngine.SystemInfo.deviceName;

        public static string operatingSystem => UnityEngine.SystemInfo.operatingSystem;

        public static OperatingSystemFamily operatingSystemFamily => UnityEngine.SystemInfo.operatingSystemFamily;

        public static int processorCount => UnityEngine.SystemInfo.processorCount;

        public static int systemMemorySize => UnityEngine.SystemInfo.systemMemorySize;

        public static string graphicsDeviceName => UnityEngine.SystemInfo.graphicsDeviceName;
    }

    public static class Screen
    {
        public static int width => UnityEngine.Screen.width;

        public static int height => UnityEngine.Screen.height;

        public static float dpi => UnityEngine.Screen.dpi;
    }
}
