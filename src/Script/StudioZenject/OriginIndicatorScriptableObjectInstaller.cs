/*
 * Creates the origin indicator from a prefab at the world origin, unrotated and with no parent,
 * then registers an OriginIndicatorService built around that object under its interfaces.
 */
using Zenject;
using UnityEngine;
using Script.Services;

namespace Script.StudioZenject
{
    /// <summary>
    /// Instantiate the origin indicator prefab and bind Script.Services.OriginIndicatorService to its interfaces.
    /// </summary>
    [CreateAssetMenu(fileName = "OriginIndicatorScriptableObjectInstaller", menuName = "Installers/OriginIndicatorScriptableObjectInstaller")]
    public class OriginIndicatorScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField] private GameObject _originIndicatorPrefab;

        public GameObject CreatedOriginIndicator { get; private set; }
        
        public override void InstallBindings()
        {
            CreatedOriginIndicator = Container.InstantiatePrefab(_originIndicatorPrefab, Vector3.zero, Quaternion.identity, null);

            // NonLazy makes the container build the service during startup rather than on first
            // request, and the created indicator is passed in as a constructor argument.
            Container
                .BindInterfacesTo<OriginIndicatorService>()
                .AsSingle()
                .WithArguments(CreatedOriginIndicator)
                .NonLazy();
        }
    }
}
