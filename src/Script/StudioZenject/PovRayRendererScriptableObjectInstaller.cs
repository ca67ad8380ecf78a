/*
 * Registers the serialized POV-Ray path settings as the IPovRayApplicationPaths instance unless
 * one is already bound, and adds a factory that builds PovExporter objects from a PovConfig.
 * Validate, run through Zenject's validation, throws an exception naming the root directory path
 * when it is missing or empty.
 */
using UnityEngine;
using Zenject;
using Script.Render;
using UnityEngine.SceneManagement;
using System.Text;

namespace Script.StudioZenject
{
    /// <summary>
    /// Bind IPovRayApplicationPaths to PovRayApplicationPaths <br />
    /// Bind PovExporter_Factory to PovExporter
    /// </summary>
    [CreateAssetMenu(fileName = "PovRayRendererScriptableObjectInstaller", menuName = "Installers/PovRayRendererScriptableObjectInstaller")]
    public class PovRayRendererScriptableObjectInstaller : ScriptableObjectInstaller, IValidatable
    {
        [Tooltip("Paths to POV Ray")]
        [SerializeField]
        public PovRayApplicationPaths PovRayApplicationPaths;
        
        public override void InstallBindings()
        {
            // FromInstance supplies this serialized object itself rather than constructing a new
            // one.
            Container.Bind<IPovRayApplicationPaths>().FromInstance(PovRayApplicationPaths).AsSingle().IfNotBound();
            Container
                .BindFactory<PovConfig, PovExporter, PovExporter_Factory>()
                .AsSingle();
        }

        public void Validate()
        {
            var fieldNotAssigned = false;
            var settingsNotAssignedSb = new StringBuilder();
            // Only the root directory path inside PovRayApplicationPaths is checked; a null
            // reference or an empty Path counts as missing.
            fieldNotAssigned |= IsMissingReference(PovRayApplicationPaths.RootDirectoryPathBase, nameof(PovRayApplicationPaths.RootDirectoryPathBase), settingsNotAssignedSb);

            if (fieldNotAssigned)
            {
                throw new ZenjectException(
                    $"The following settings have not been configured in the Installer. \n Scene: {SceneManager.GetActiveScene().name} \n Missing Settings: {settingsNotAssignedSb}");
            }
        }

        /// <summary>
        /// Used for validation to check if the field is created, nullable obj extension
        /// </summary>
        private bool IsMissingReference(Studio.Common.Path.DynamicPathBase fieldReference, string fieldName, StringBuilder sb)
        {
            // Each missing field adds its name plus ", " to the exception message.
            if (fieldReference != null && !string.IsNullOrEmpty(fieldReference.Path))
                return false;

            sb.Append(fieldName + ", ");
            return true;
        }
    }
}
