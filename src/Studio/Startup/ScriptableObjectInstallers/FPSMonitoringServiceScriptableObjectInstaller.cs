/*
 * Binds the monitoring config asset as a single instance and the FPS monitoring service to its
 * interfaces. NonLazy creates the service when the container starts.
 */
using Beltarel.Core;
using Studio.Application.Analytics.FPSReporting;
using UnityEngine;
using Zenject;

namespace Studio.Startup.ScriptableObjectInstallers
{
    [CreateAssetMenu(
        fileName = "FPSMonitoringServiceScriptableObjectInstaller",
        menuName = "Installers/FPSMonitoringServiceScriptableObjectInstaller"
    )]
    public class FPSMonitoringServiceScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField]
        [Expandable]
        private FPSMonitoringServiceConfig config;

        public override void InstallBindings()
        {
            Container.BindInstance(config).AsSingle();
            Container.BindInterfacesTo<FPSMonitoringService>().AsSingle().NonLazy();
        }
    }
}
