/*
 * Maps Unity's runtime platform to an OSType and reads the OS version string from Unity's
 * SystemInfo. On Windows it picks 32- or 64-bit by whether the current process is 64-bit. Each
 * SystemInfoService constructor stores itself in the interface's static Instance, so the most
 * recently created one is what Instance returns. The extension methods turn OSType into simple
 * platform checks.
 */
using System;
using Studio.DataModel.Info;
using UnityEngine;

namespace Studio.Application.Services.Info
{
    public interface ISystemInfoService
    {
        public static ISystemInfoService Instance { get; protected set; }
        OSType OSType { get; }
        string OSVersion { get; }
    }

    public static class SystemInfoServiceExtension
    {
        public static bool IsWindows(this ISystemInfoService systemInfoService)
            => systemInfoService.OSType switch { OSType.Windows32 => true, OSType.Windows64 => true, _ => false };
        public static bool IsWindows32(this ISystemInfoService systemInfoService) => systemInfoService.OSType is OSType.Windows32;
        public static bool IsWindows64(this ISystemInfoService systemInfoService) => systemInfoService.OSType is OSType.Windows64;
        public static bool IsMacOS(this ISystemInfoService systemInfoService) => systemInfoService.OSType is OSType.MacOS;
    }

    public class SystemInfoService : ISystemInfoService
    {
        /// <summary>
        /// This is evaluated on every read. Any platform other than macOS or Windows, in the editor
        /// or a player, throws NotSupportedException, so the IsWindows and IsMacOS extensions throw
        /// there too.
        /// </summary>
        public OSType OSType => UnityEngine.Application.platform switch
        {
            RuntimePlatform.OSXEditor => OSType.MacOS,
            RuntimePlatform.OSXPlayer => OSType.MacOS,
            RuntimePlatform.WindowsEditor => Environment.Is64BitProcess ? OSType.Windows64 : OSType.Windows32,
            RuntimePlatform.WindowsPlayer => Environment.Is64BitProcess ? OSType.Windows64 : OSType.Windows32,
            _ => throw new NotSupportedException("Unsupported OS")
        };
        public string OSVersion => SystemInfo.operatingSystem;

        public SystemInfoService() => ISystemInfoService.Instance = this;
    }
}
