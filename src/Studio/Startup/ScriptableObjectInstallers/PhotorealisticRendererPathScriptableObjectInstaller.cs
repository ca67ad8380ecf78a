/*
 * Works out where the photorealistic renderer's directory and executable sit on the current
 * platform and binds both paths into the Zenject container. InstallBindings reads the platform and
 * process bitness, passes them to GetPhotorealisticRendererPath to build the directory, then
 * passes that directory to GetPhotorealisticRendererBinaryPath to build the executable path. The
 * second path is built on the first, so the directory must be resolved first. OnValidate raises an
 * error in the editor when the base path asset is missing or has an empty Path.
 */
using System;
using System.Text;
using static Studio.Application.Configuration.Path.StudioPath;
using Studio.Common.Path;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Studio.Startup.ScriptableObjectInstallers
{
    [CreateAssetMenu(fileName = "PhotorealisticRendererPathScriptableObjectInstaller", menuName = "Installers/PhotorealisticRendererPathScriptableObjectInstaller")]
    public class PhotorealisticRendererPathScriptableObjectInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// Its Path is the prefix for every path built here, and OnValidate reports it when the
        /// reference or its Path is empty.
        /// </summary>
        [Tooltip("Path to the PhotoRealisticRenderer directory.")]
        [SerializeField]
        private DynamicPathBase _photorealisticRendererBasePath;

        /// <summary>
        /// The relative parts are joined to the base path by plain string concatenation, with no
        /// separator handling, so any slashes must be written into these values.
        /// </summary>
        [SerializeField]
        private string _photorealisticRendererRelativePathMac = "/mac/";

        [SerializeField]
        private string _photorealisticRendererRelativePathWin32 = "/win/32/";
        
        [SerializeField]
        private string _photorealisticRendererRelativePathWin64 = "/win/64/";
        
        [SerializeField]
        private string _photorealisticRendererBinaryRelativePathMac = "eyesight.app/Contents/MacOS/eyesight";

        [SerializeField]
        private string _photorealisticRendererBinaryRelativePathWin = "eyesight.exe";

        public override void InstallBindings()
        {
            // The platform and bitness are read once, at install time; Is64BitProcess reports the
            // running process, not the operating system.
            RuntimePlatform currentPlatform = UnityEngine.Application.platform;
            bool is64Bit = Environment.Is64BitProcess;
            
            // Photorealistic Renderer Directory
            var photorealisticRendererFullPath =
                GetPhotorealisticRendererPath(_photorealisticRendererBasePath.Path, currentPlatform, is64Bit);
            
            // IfNotBound keeps any earlier PhotorealisticRendererDirectory binding, and NonLazy
            // creates the instance when the container starts instead of on first use.
            Container.BindInterfacesAndSelfTo<PhotorealisticRendererDirectory>()
                .AsSingle()
                .WithArguments(photorealisticRendererFullPath)
                .NonLazy()
                .IfNotBound();

            // Photorealistic Renderer Binary
            var photorealisticRendererBinaryFullPath =
                GetPhotorealisticRendererBinaryPath(photorealisticRendererFullPath, currentPlatform);
                        
            // The executable path is built from the directory path above, so the two bound values
            // always agree with each other.
            Container.BindInterfacesAndSelfTo<PhotorealisticRendererBinary>()
                .AsSingle()
                .WithArguments(photorealisticRendererBinaryFullPath)
                .NonLazy()
                .IfNotBound();
        }

        /// <summary>
        /// With basePath "C:/R" on WindowsPlayer and is64Bit true, this returns "C:/R/win/64/"; on
        /// OSXPlayer it returns "C:/R/mac/". Any platform outside the four macOS and Windows cases
        /// throws.
        /// </summary>
        public string GetPhotorealisticRendererPath(string basePath, RuntimePlatform platform, bool is64Bit)
        {
            switch (platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return basePath + _photorealisticRendererRelativePathMac;
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    var platformPath = is64Bit ? _photorealisticRendererRelativePathWin64 : _photorealisticRendererRelativePathWin32;
                    return basePath + platformPath;
                default:
                    throw new Exception($"Unrecognized platform: {platform}");
            }
        }
        
        /// <summary>
        /// Only the file name depends on the platform here, because the bitness is already part of
        /// dirPath; for example "B/mac/" becomes "B/mac/eyesight.app/Contents/MacOS/eyesight".
        /// </summary>
        public string GetPhotorealisticRendererBinaryPath(string dirPath, RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return dirPath + _photorealisticRendererBinaryRelativePathMac;
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return dirPath + _photorealisticRendererBinaryRelativePathWin;
                default:
                    throw new Exception($"Unrecognized platform: {platform}");
            }
        }

        /// <summary>
        /// Unity calls OnValidate when the asset is loaded or edited in the inspector, so a missing
        /// base path shows up as an exception that names the setting and the active scene.
        /// </summary>
        void OnValidate()
        {
            var isAnyMissingReference = false;
            var StringBuilder = new StringBuilder();

            if (isAnyMissingReference || IsMissingReference( _photorealisticRendererBasePath, $"{nameof(_photorealisticRendererBasePath)}", StringBuilder))
                throw new ZenjectException($"The following settings have not been configured in the Installer. \n " +
                                           $"Scene: {SceneManager.GetActiveScene().name} \n " +
                                           $"Missing Settings: {StringBuilder}");
        }

        /// <summary>
        /// A setting counts as missing when the reference tests false or its Path is null or empty;
        /// the name and ", " are appended to sb, so the message keeps the trailing comma.
        /// </summary>
        private bool IsMissingReference(DynamicPathBase fieldReference, string fieldName, StringBuilder sb)
        {
            if (!fieldReference || string.IsNullOrEmpty(fieldReference.Path) )
            {
                sb.Append($"{fieldName}, ");
                return true;
            }
            return false;
        }
    }
}
