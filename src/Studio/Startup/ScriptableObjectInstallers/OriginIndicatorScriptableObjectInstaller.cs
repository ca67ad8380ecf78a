/*
 * Binds a factory that instantiates the origin indicator prefab, plus an origin indicator service
 * that is created eagerly.
 */
using Studio.Presentation.Services;
using Studio.Presentation.World;
using UnityEngine;
using Zenject;

namespace Studio.Startup.ScriptableObjectInstallers
{
    [CreateAssetMenu(fileName = "OriginIndicatorScriptableObjectInstaller", menuName = "Installers/OriginIndicatorScriptableObjectInstaller")]
    public class OriginIndicatorScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField] private OriginIndicator _originIndicatorPrefab = default;

        public override void InstallBindings()
        {
            // Every Create call produces a new injected instance of the prefab.
            Container.BindFactory<IOriginIndicator, IOriginIndicator.Factory>()
                .FromMethod(c => c.InstantiatePrefabForComponent<OriginIndicator>(_originIndicatorPrefab));
            // NonLazy builds the service when the container starts, even if nothing resolves it.
            Container.BindInterfacesTo<OriginIndicatorService>().AsSingle().NonLazy();
        }
    }
}
