/*
 * Binds the Collada export service and its job factory, giving the service the mesh directory and
 * the mesh info file path. Validate reports which of the two path settings is empty.
 */
using Script.Services.ColladaExport;
using Script.UI_Script.Exporter;
using Studio.Common.Path;
using System.Text;
using Studio.Startup.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Studio.Startup.ScriptableObjectInstallers
{
    [CreateAssetMenu(
        fileName = "ColladaExporterPathsScriptableObjectInstaller",
        menuName = "Installers/ColladaExporterPathsScriptableObjectInstaller"
    )]
    public class ColladaExporterPathsScriptableObjectInstaller : ScriptableObjectInstaller, IValidatable
    {
        [Tooltip("Path to Collada Mesh files")]
        [SerializeField]
        private DynamicPathBase colladaMeshDirectory;

        [Tooltip("Path to Collada Mesh Info File")]
        [SerializeField]
        private DynamicPathBase colladaMeshInfoFilePath;

        public override void InstallBindings()
        {
            // If the helper returns null, the null-conditional skips the whole rest of the chain,
            // including reading either Path.
            ZenjectUtility.BindInterfacesToIfNotBound<IColladaExportService, ColladaExportService>(Container)?.AsSingle().WithArguments(colladaMeshDirectory.Path, colladaMeshInfoFilePath.Path);
            ZenjectUtility.BindInterfacesToIfNotBound<IColladaExportJobFactory, ColladaExportJobFactory>(Container)?.AsSingle();
        }

        public void Validate()
        {
            var hasMissingSettings = false;
            var sb = new StringBuilder();
            // The single | evaluates both checks, so both missing names get appended. With both
            // unset, sb ends up as "colladaMeshDirectory, colladaMeshInfoFilePath, ".
            hasMissingSettings |= IsMissingReference(colladaMeshDirectory, nameof(colladaMeshDirectory), sb)
                                  | IsMissingReference(colladaMeshInfoFilePath, nameof(colladaMeshInfoFilePath), sb);
            if (hasMissingSettings)
            {
                throw new ZenjectException($"The following settings have not been configured in the Installer. \n Scene: {SceneManager.GetActiveScene().name} \n Missing Settings: {sb}");
            }
        }

        /// <summary>
        /// A setting counts as missing when the reference is null or its Path is null or empty. In
        /// that case its field name and ", " are appended to the report.
        /// </summary>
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
