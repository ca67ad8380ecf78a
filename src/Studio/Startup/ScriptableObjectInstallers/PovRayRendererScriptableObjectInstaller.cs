/*
 * Supplies the POV-Ray settings to the container. It binds the serialized PovRayApplicationPaths
 * instance as IPovRayApplicationPaths and registers a factory that builds a PovExporter from a
 * PovConfig. Validate, run through Zenject's IValidatable, checks that the root directory path is
 * set.
 */
using Studio.Application.Configuration.Path;
using Studio.Common.Path;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using System.Text;

namespace Studio.Startup.ScriptableObjectInstallers
{
    [CreateAssetMenu(fileName = "PovRayRendererScriptableObjectInstaller", menuName = "Installers/PovRayRendererScriptableObjectInstaller")]
    public class PovRayRendererScriptableObjectInstaller : ScriptableObjectInstaller, IValidatable
    {
        /// <summary>
        /// This same instance is the one bound, so values edited on the asset are what consumers
        /// read.
        /// </summary>
        [Tooltip("Paths to POV Ray")]
        [SerializeField]
        public PovRayApplicationPaths PovRayApplicationPaths;

        public override void InstallBindings()
        {
            // IfNotBound keeps any IPovRayApplicationPaths that a container installed earlier
            // already holds.
            Container
                .Bind<IPovRayApplicationPaths>()
                .FromInstance(PovRayApplicationPaths)
                .AsSingle()
                .IfNotBound();
            
            // Callers get a PovExporter_Factory and call it with a PovConfig; AsSingle shares one
            // factory instance.
            Container
                .BindFactory<PovConfig, PovExporter, PovExporter_Factory>()
                .AsSingle();
        }
        
        public void Validate()
        {
            var isAnyMissingReference = false;
            var StringBuilder = new StringBuilder();

            // Only RootDirectoryPathBase is checked; the exception lists the missing name and the
            // active scene.
            if (isAnyMissingReference || IsMissingReference(PovRayApplicationPaths.RootDirectoryPathBase, $"{nameof(PovRayApplicationPaths.RootDirectoryPathBase)}", StringBuilder))
                throw new ZenjectException($"The following settings have not been configured in the Installer. \n " +
                                           $"Scene: {SceneManager.GetActiveScene().name} \n " +
                                           $"Missing Settings: {StringBuilder}");
        }
        
        private bool IsMissingReference(DynamicPathBase fieldReference, string fieldName, StringBuilder sb)
        {
            // A null reference or an empty Path both count as missing, and the name plus ", " is
            // added to sb.
            if (fieldReference == null || string.IsNullOrEmpty(fieldReference.Path))
            {
                sb.Append(fieldName + ", ");
                return true;
            }
            return false;
        }
    }
}
