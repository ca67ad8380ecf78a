/*
 * Binds a factory that instantiates the orientation cube prefab, a shared orientation cube service
 * if none is bound, and a presenter factory. The presenter factory turns a view component into a
 * CameraOrientationCubePresenter.
 */
using Studio.Presentation.Camera;
using Studio.Presentation.Services;
using Studio.Presentation.UI.Presenters;
using Studio.Startup.Utility;
using Studio.View.SubComponents;
using UnityEngine;
using Zenject;

namespace Studio.Startup.ScriptableObjectInstallers
{
    [CreateAssetMenu(fileName = "OrientationCubeInstaller", menuName = "Installers/OrientationCubeInstaller")]
    public class OrientationCubeInstaller : ScriptableObjectInstaller
    {
        [SerializeField] private OrientationCube _orientationCubePrefab = default;

        public override void InstallBindings()
        {
            // Each Create call instantiates a fresh copy of the prefab through the container, so
            // the copy's components get injected.
            Container.BindFactory<IOrientationCube, IOrientationCube.Factory>()
                .FromMethod(c => c.InstantiatePrefabForComponent<OrientationCube>(_orientationCubePrefab));
            ZenjectUtility.BindInterfacesToIfNotBound<ISharedCameraOrientationCubeService, SharedCameraOrientationCubeService>(Container)?.AsSingle();
            // The factory's parameter is the view component, and each call builds a
            // CameraOrientationCubePresenter for it.
            Container.BindFactory<ICameraOrientationCubeViewComponent, ICameraOrientationCubePresenter, ICameraOrientationCubePresenter.Factory>().To<CameraOrientationCubePresenter>().AsSingle();
        }
    }
}
