/*
 * Scene MonoInstaller that applies StudioCommonInstaller's bindings to this context's container.
 */
using Zenject;

namespace Studio.Common
{
    public class StudioCommonMonoInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            StudioCommonInstaller.Install(Container);
        }
    }
}
