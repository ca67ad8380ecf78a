/*
 * Works out where the photorealistic renderer lives on the running platform and registers that
 * directory and the renderer executable path as singletons. The directory is the configured base
 * path plus a platform subfolder: Mac, or Windows 32 or 64 chosen by process bitness. The binary
 * path is that directory plus a per-platform executable path. Each binding is skipped if its type
 * is already bound, and any platform other than macOS or Windows throws during installation.
 * OnValidate rejects a missing or empty base path.
 */
using System;
using System.Text;
using UnityEngine;
using Zenject;
using Script.Supports.StudioPath;
using UnityEngine.SceneManagement;
using Studio.Common.Path;

namespace Script.StudioZenject
{
    /// <summary> 
    /// Bind Script.Supports.StudioPath.PhotorealisticRendererDirectory to Object <br />
    /// Bind Script.Supports.StudioPath.PhotorealisticRendererDirectory to IPhotorealisticRendererDirectory <br />
    /// Bind Script.Supports.StudioPath.PhotorealisticRendererBinary to Object <br />
    /// Bind Script.Supports.StudioPath.PhotorealisticRendererBinary to IPhotorealisticRendererBinary <br />
    /// </summary>
    [CreateAssetMenu(fileName = "PhotorealisticRendererPathScriptableObjectInstaller", menuName = "Installers/PhotorealisticRendererPathScriptableObjectInstaller")]
    public class PhotorealisticRendererPathScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [Tooltip("Path to the PhotoRealisticRenderer directory.")]
        [SerializeField]
        private DynamicPathBase _photorealisticRendererBasePath;

        /// <summary>
        /// Segments are joined by plain string concatenation, so each subfolder carries its own
        /// leading and trailing slash. A base path that itself ends in a slash yields a double
        /// slash.
        /// </summary>
        [SerializeField] private string _photorealisticRendererRelativePathMac = "/mac/";
        [SerializeField] private string _photorealisticRendererRelativePathWin32 = "/win/32/";
        [SerializeField] private string _photorealisticRendererRelativePathWin64 = "/win/64/";
        /// <summary>
        /// Binary paths are relative to the platform directory; on macOS the path points inside the
        /// application bundle to the executable.
        /// </summary>
        [SerializeField] private string _photorealisticRendererBinaryRelativePathMac = "eyesight.app/Contents/MacOS/eyesight";
        [SerializeField] private string _photorealisticRendererBinaryRelativePathWin = "eyesight.exe";
        
        public override void InstallBindings()
        {
            var platform = Application.platform;
            // The bitness of the running process, not of the operating system, picks the Windows
            // 32 or 64 subfolder.
            var is64BitProcess = Environment.Is64BitProcess;
            var photorealisticRendererPath = GetPhotorealisticRendererPath(_photorealisticRendererBasePath.Path, platform, is64BitProcess);
            Container
                .BindInterfacesAndSelfTo<PhotorealisticRendererDirectory>()
                .AsSingle()
                .WithArguments(photorealisticRendererPath)
                .NonLazy()
                .IfNotBound();
            
            // The binary path is derived from the directory computed above, so both bindings agree
            // on location; IfNotBound skips each binding independently.
            var photorealisticRendererBinaryPath = GetPhotorealisticRendererBinaryPath(photorealisticRendererPath, platform);
            Container
                .BindInterfacesAndSelfTo<PhotorealisticRendererBinary>()
                .AsSingle()
                .WithArguments(photorealisticRendererBinaryPath)
                .NonLazy()
                .IfNotBound();
        }

        /// <summary>
        /// Example: base "/opt/r" on WindowsPlayer with is64Bit true gives "/opt/r/win/64/", and on
        /// OSXEditor it gives "/opt/r/mac/". Linux and every other platform reach the default
        /// branch and throw.
        /// </summary>
        internal string GetPhotorealisticRendererPath(string basePath, RuntimePlatform platform, bool is64Bit)
        {
            switch (platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return basePath + _photorealisticRendererRelativePathMac;
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    var windowsSubDir =  is64Bit ? _photorealisticRendererRelativePathWin64 : _photorealisticRendererRelativePathWin32;
                    return basePath + windowsSubDir;
                default:
                    throw new Exception($"Unrecognized platform: {platform}");
            }
        }
        
        /// <summary>
        /// Example: dirPath "/opt/r/mac/" on OSXPlayer gives
        /// "/opt/r/mac/eyesight.app/Contents/MacOS/eyesight", while Windows appends the .exe name.
        /// It accepts the same platforms as GetPhotorealisticRendererPath.
        /// </summary>
        internal string GetPhotorealisticRendererBinaryPath(string dirPath, RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return dirPath +_photorealisticRendererBinaryRelativePathMac;
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    return dirPath + _photorealisticRendererBinaryRelativePathWin;
                default:
                    throw new Exception($"Unrecognized platform: {platform}");
            }
        }

        /// <summary>
        /// Unity calls OnValidate when the asset is loaded or edited in the editor, so throwing
        /// here reports a missing base path there. The |= pattern lets further checks add their
        /// names to the same message.
        /// </summary>
        private void OnValidate()
        {
            var fieldNotAssigned = false;
            var settingsNotAssignedSb = new StringBuilder();
            fieldNotAssigned |= IsMissingReference(_photorealisticRendererBasePath, nameof(_photorealisticRendererBasePath), settingsNotAssignedSb);

            if (fieldNotAssigned)
            {
                throw new ZenjectException(
                    $"The following settings have not been configured in the Installer. \n Scene: {SceneManager.GetActiveScene().name} \n Missing Settings: {settingsNotAssignedSb}");
            }
        }

        /// <summary>
        /// Used for validation to check if the field is created, nullable obj extension
        /// </summary>
        private bool IsMissingReference(DynamicPathBase fieldReference, string fieldName, StringBuilder sb)
        {
            // A null reference and an empty Path both count as missing. The field name plus ", "
            // is appended so that several names read as a list.
            if (fieldReference != null && !string.IsNullOrEmpty(fieldReference.Path)) return false;

            sb.Append(fieldName + ", ");
            return true;
        }
    }
}
