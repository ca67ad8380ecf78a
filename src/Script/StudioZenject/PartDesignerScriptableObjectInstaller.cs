/*
 * Registers PartDesignerService under its interfaces, unless IPartDesignerService already has a
 * binding. It passes the service the path of the cache directory field and the path held by the
 * application-path field.
 */
using Zenject;
using UnityEngine;
using Script.Services;
using Studio.Common.Path;

namespace Script.StudioZenject
{
    /// <summary>
    /// Bind Script.Services.PartDesignerService to Script.Services.IPartDesignerService
    /// </summary>
    [CreateAssetMenu(fileName = "PartDesignerScriptableObjectInstaller", menuName = "Installers/PartDesignerScriptableObjectInstaller")]
    public class PartDesignerScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [Tooltip("PartDesigner Cached directory")]
        [SerializeField]
        private DynamicPathBase PartDesignerLocalCacheDirectory;

        [Tooltip("Path to file storing the path to the PartDesigner application.")]
        [SerializeField]
        private DynamicPathBase PartDesignerApplicationPath;
        
        public override void InstallBindings()
        {
            // This returns null when IPartDesignerService is already bound, so the
            // null-conditional skips the whole remaining chain and the existing binding stays.
            // Otherwise NonLazy builds the service at startup.
            Container
                .BindInterfacesToIfNotBound<IPartDesignerService, PartDesignerService>()?
                .AsSingle()
                .WithArguments(PartDesignerLocalCacheDirectory.Path, PartDesignerApplicationPath.Path)
                .NonLazy();
        }
    }
}
