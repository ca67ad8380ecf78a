/*
 * Registers RenderManager as one shared instance under itself and all its interfaces, built with
 * the two directory paths the installer receives as install parameters.
 */
using Zenject;

namespace Studio.Startup.StaticInstallers
{
    public class RenderManagerInstaller : Installer<string, string, RenderManagerInstaller>
    {
        readonly string _renderPresetDirectory;
        readonly string _renderQueueCacheDataDirectory;

        public RenderManagerInstaller(string renderPresetDirectory, string renderQueueCacheDataDirectory)
        {
            _renderPresetDirectory = renderPresetDirectory;
            _renderQueueCacheDataDirectory = renderQueueCacheDataDirectory;
        }

        public override void InstallBindings()
        {
            // An existing RenderManager binding wins, and the directories passed here are then
            // unused.
            if(!Container.HasBinding<RenderManager>())
            {
                // Zenject matches these extra arguments to constructor parameters by type, so with
                // two strings their order here tells them apart.
                Container
                    .BindInterfacesAndSelfTo<RenderManager>()
                    .AsSingle()
                    .WithArguments(_renderPresetDirectory, _renderQueueCacheDataDirectory);
            }
        }
    }
}
