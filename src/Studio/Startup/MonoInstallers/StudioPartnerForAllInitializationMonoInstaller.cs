/*
 * Installer whose InstallBindings adds no bindings to the container.
 */
using Zenject;

namespace Studio.Startup.MonoInstallers
{
    public class StudioPartnerForAllInitializationMonoInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
        }
    }
}
