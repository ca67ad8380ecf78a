/*
 * Binds the PartDesigner service, unless one is already bound, with the local cache directory and
 * the file holding the application path. The service is created eagerly.
 */
using Studio.Common.Path;
using Studio.Presentation.Services;
using Studio.Startup.Utility;
using UnityEngine;
using Zenject;

namespace Studio.Startup.ScriptableObjectInstallers
{
    [CreateAssetMenu(fileName = "PartDesignerScriptableObjectInstaller", menuName = "Installers/PartDesignerScriptableObjectInstaller")]
    public class PartDesignerScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [Tooltip("PartDesigner Cached directory")]
        [SerializeField] private DynamicPathBase PartDesignerLocalCacheDirectory;

        [Tooltip("Path to file storing the path to the PartDesigner application.")]
        [SerializeField] private DynamicPathBase PartDesignerApplicationPath;

        public override void InstallBindings()
        {
            // If the helper returns null, the null-conditional skips WithArguments, so neither
            // Path is read and no eager creation is set up.
            ZenjectUtility
                .BindInterfacesToIfNotBound<IPartDesignerService, PartDesignerService>(Container)?
                .AsSingle()
                .WithArguments(PartDesignerLocalCacheDirectory.Path, PartDesignerApplicationPath.Path)
                .NonLazy();
        }
    }
}
