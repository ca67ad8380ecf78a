/*
 * Checks the two serialized directory paths for render presets and queued-render cache data, then
 * passes both paths to RenderManagerInstaller. Validate must run before Install because Install
 * reads .Path on both fields. The check throws a ZenjectException that names every missing field.
 */
using System.Text;
using Studio.Common.Path;
using Studio.Startup.StaticInstallers;
using UnityEngine;
using Zenject;

namespace Studio.Startup.MonoInstallers
{
    public class RenderManagerMonoInstaller : MonoInstaller
    {
        private const string k_MissingConfigurationMessage
            = "The following dynamic paths are not configrued or empty paths in the RenderMonoInstaller. \n Missing Configrations: ";
        
        [Tooltip("Temp Path where render presets are saved.")]
        [SerializeField]
        private DynamicPathBase renderPresetDirectory;

        [Tooltip("Temp Path where data for queued renders are saved.")]
        [SerializeField]
        private DynamicPathBase renderQueueCacheDataDirectory;
        
        public override void InstallBindings()
        {
            Validate();

            Installer<string, string, RenderManagerInstaller>.Install(Container,renderPresetDirectory.Path,renderQueueCacheDataDirectory.Path);
        }

        private void Validate()
        {
            var hasMissingConfigurations = false;
            
            StringBuilder sb = new StringBuilder();
            // The |= operator evaluates both calls, so a missing second field is still reported
            // when the first is missing as well.
            hasMissingConfigurations |= IsMissReference(renderPresetDirectory, nameof(renderPresetDirectory), sb);
            hasMissingConfigurations |= IsMissReference(renderQueueCacheDataDirectory, nameof(renderQueueCacheDataDirectory), sb);

            // With both fields missing, the message ends "renderPresetDirectory,
            // renderQueueCacheDataDirectory, ", including the trailing comma.
            if (hasMissingConfigurations)
                throw new ZenjectException($"{k_MissingConfigurationMessage}{sb}");
        }

        /// <summary>
        /// Returns true and appends the field name when the reference is null or its Path is null
        /// or empty; otherwise it returns false and leaves sb unchanged.
        /// </summary>
        private bool IsMissReference(DynamicPathBase fieldReference, string fieldName, StringBuilder sb)
        {
            if (fieldReference != null && !string.IsNullOrEmpty(fieldReference.Path))
                return false;

            sb.Append($"{fieldName}, ");

            return true;
        }
    }
}
