/*
 * Registers one LoadedFileService object under both its read contract and its setter contract, so
 * a value set through the setter is what users of ILoadedFileService see.
 */
using Script.Services;
using Zenject;

namespace Studio.Startup.StaticInstallers
{
    public class LoadedFileServiceInstaller : Installer<LoadedFileServiceInstaller>
    {
        public override void InstallBindings()
        {
            var hasLoadedFileService = Container.HasBinding<ILoadedFileService>();
            var hasLoadedFileServiceSetter = Container.HasBinding<ILoadedFileServiceSetter>();
            // Nothing is created when both contracts are already bound; if only one is, IfNotBound
            // keeps that existing binding and the new object fills just the missing contract.
            if (!hasLoadedFileService || !hasLoadedFileServiceSetter)
            {
                // Container.Instantiate builds and injects the service right now, at install time,
                // not on first resolve.
                var service = Container.Instantiate<LoadedFileService>();
                Container
                    .Bind<ILoadedFileService>()
                    .FromInstance(service)
                    .AsSingle()
                    .IfNotBound();

                Container
                    .Bind<ILoadedFileServiceSetter>()
                    .FromInstance(service)
                    .AsSingle()
                    .IfNotBound();
            }
        }
    }
}
