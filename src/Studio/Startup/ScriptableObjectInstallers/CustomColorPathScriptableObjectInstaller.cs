/*
 * Builds the custom-color directory and settings file paths for the running platform and binds
 * them as singletons unless they are already bound. InstallBindings joins the platform root with
 * the directory name, then joins that result with the settings file name. Validate throws a
 * ZenjectException naming the active scene and every unset setting.
 */
using Studio.Application.Configuration.Path;
using Studio.Common.Path;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Studio.Startup.ScriptableObjectInstallers
{
    [CreateAssetMenu(
        fileName = "CustomColorPathScriptableObjectInstaller",
        menuName = "Installers/CustomColorPathScriptableObjectInstaller"
    )]
    public class CustomColorPathScriptableObjectInstaller : ScriptableObjectInstaller, IValidatable
    {
        [Tooltip("Custom Colors Directory Name")]
        [SerializeField]
        private string customColorsDirectoryName;

        [Header("Custom Color Settings File")]
        [Tooltip("Custom Color Settings Filename")]
        [SerializeField]
        private string customColorSettingsFile;

        [Header("Custom Colors Directory")]
        [Tooltip("Custom Colors Directory on OSX")]
        [SerializeField]
        private DynamicPathBase osxRootCustomPath;

        [Tooltip("Custom Colors Directory on Windows")]
        [SerializeField]
        private DynamicPathBase windowsRootCustomPath;

        public override void InstallBindings()
        {
            var platform = UnityEngine.Application.platform;
            // Both platform Path values are read before the platform is chosen, so both path
            // references must be set even though only one is used.
            var customColorDir = GetCustomColorDirectory(osxRootCustomPath.Path, windowsRootCustomPath.Path, customColorsDirectoryName, platform);

            Container.Bind<StudioPath.CustomColorDirectory>().AsSingle().WithArguments(customColorDir).NonLazy().IfNotBound();

            // Builds on customColorDir. For example, a root "C:\Data", directory "Colors" and file
            // "settings.json" give "C:\Data\Colors\settings.json".
            var customColorSettings = Path.Combine(customColorDir, customColorSettingsFile);

            Container.Bind<StudioPath.CustomColorSettings>().AsSingle().WithArguments(customColorSettings).NonLazy().IfNotBound();
        }

        /// <summary>
        /// Despite its name, fileName receives the directory name. Only the Windows and macOS
        /// editor and player cases are handled; any other platform, such as Linux, throws.
        /// </summary>
        private string GetCustomColorDirectory(string osxPath, string windowsPath, string fileName, RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    return Path.Combine(windowsPath, fileName);
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return Path.Combine(osxPath, fileName);
                default:
                    throw new System.Exception($"Unrecognized platform: {platform}");
            }
        }

        public void Validate()
        {
            StringBuilder sb = new StringBuilder();
            bool hasMissingSettings = false;

            // The two name messages are appended without a separator, while the path names that
            // follow each end with ", ".
            if (string.IsNullOrEmpty(customColorsDirectoryName))
            {
                hasMissingSettings = true;
                sb.Append("Custom Color Directory Name was not specified.");
            }

            if (string.IsNullOrEmpty(customColorSettingsFile))
            {
                hasMissingSettings = true;
                sb.Append("Custom Color Settings File Name was not specified.");
            }

            // The |= operator still runs each check after an earlier failure, so every missing
            // path name is reported.
            hasMissingSettings |= IsMissingReference(osxRootCustomPath, nameof(osxRootCustomPath), sb);
            hasMissingSettings |= IsMissingReference(windowsRootCustomPath, nameof(windowsRootCustomPath), sb);

            if (hasMissingSettings)
            {
                throw new ZenjectException($"The following settings have not been configured in the Installer. \n Scene: {SceneManager.GetActiveScene().name} \n Missing Settings: {sb}");
            }
        }

        private bool IsMissingReference(DynamicPathBase fieldReference, string fieldName, StringBuilder sb)
        {
            if (fieldReference != null && !string.IsNullOrEmpty(fieldReference.Path))
            {
                return false;
            }
            sb.Append(fieldName + ", ");
            return true;
        }
    }
}
