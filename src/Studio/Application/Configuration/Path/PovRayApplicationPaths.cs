/*
 * Works out where the renderer's executable and message ini live for the running platform. Unity
 * serializes the class: two DynamicPathBase assets give the root and temp folders, and string
 * fields hold relative paths that can be changed in the inspector. BinaryPath and IniFilePath join
 * the root with a relative path picked from the platform and, for the binary, from the process
 * bitness, and they do this again on every read.
 */
using System;
using System.IO;
using Studio.Common.Path;
using UnityEngine;

namespace Studio.Application.Configuration.Path
{
    /// <summary>
    /// [Serializable] lets Unity store the public fields and the SerializeField-marked field inside
    /// the owning object, so a saved value replaces the default initializers below.
    /// </summary>
    [Serializable]
    public class PovRayApplicationPaths : IPovRayApplicationPaths
    {
        [Tooltip("Temp Path where POV Ray render data are saved.")]
        public DynamicPathBase RootDirectoryPathBase;

        [Tooltip("Temp Path where POV Ray render data are saved.")]
        [SerializeField] private DynamicPathBase _povRayTempRenderDataPath;
        
        /// <summary>
        /// Both paths are read from the assets each time they are accessed; a null asset throws.
        /// </summary>
        public string TempRenderDataPath => _povRayTempRenderDataPath.Path;
        public string RootDirectory => RootDirectoryPathBase.Path;
        
        /// <summary>
        /// Windows relative paths use backslashes and macOS ones use forward slashes, and
        /// Path.Combine joins them to RootDirectory unchanged, so each string's own separator is
        /// what reaches the file system.
        /// </summary>
        public string Windows64BitBinaryRelativePath = "win\\bin\\pvengine64.exe";
        public string Windows32BitBinaryRelativePath = "win\\bin\\pvengine32.exe";

        public string IniFile = "message.ini";
        public string OSXIniRelativePath = "mac/ini/";
        public string WindowsIniRelativePath = "win\\ini\\";
        public string OSXBinaryRelativePath = "mac/bin/povray";
        
        private readonly string _binaryDataRelativePath;
        private readonly string _iniFileRelativePath;

        /// <summary>
        /// For example, a 64-bit Windows process gives RootDirectory combined with
        /// "win\bin\pvengine64.exe", and a macOS editor gives RootDirectory combined with
        /// "mac/bin/povray".
        /// </summary>
        public string BinaryPath => System.IO.Path.Combine(RootDirectory, PovRayBinaryRelativePath(UnityEngine.Application.platform, Environment.Is64BitProcess));

        public string IniFilePath => System.IO.Path.Combine(RootDirectory, PathToMessageIniFile(UnityEngine.Application.platform));

        public PovRayApplicationPaths() 
        {
            // The platform is fixed at construction time, so the cached relative paths never
            // change afterwards.
            _binaryDataRelativePath = PovRayBinaryRelativePath(UnityEngine.Application.platform, Environment.Is64BitProcess);
            _iniFileRelativePath = PathToMessageIniFile(UnityEngine.Application.platform);
        }

        public string PovRayBinaryRelativePath(RuntimePlatform runtimePlatform, bool is64Bit)
        {
            // Every platform that is not macOS gets the Windows binary.
            if (runtimePlatform == RuntimePlatform.OSXEditor || runtimePlatform == RuntimePlatform.OSXPlayer)
                return OSXBinaryRelativePath;
            return is64Bit ? Windows64BitBinaryRelativePath : Windows32BitBinaryRelativePath;
        }

        public string PathToMessageIniFile(RuntimePlatform platform)
        {
            var installDirectory = (platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.OSXPlayer)
                ? OSXIniRelativePath
                : WindowsIniRelativePath;

            // For example, on Windows this gives "win\ini\message.ini".
            return System.IO.Path.Combine(installDirectory, IniFile);
        }
    }
}
