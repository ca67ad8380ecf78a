/*
 * Registers a single RenderManager under its own type and every interface it implements, and
 * passes it the two directory strings given to this installer. If a RenderManager binding already
 * exists, it is left untouched.
 */
using Zenject;

public class RenderManagerInstaller : Installer<string, string, RenderManagerInstaller>
{
    private readonly string _renderPresetDirectory;
    private readonly string _renderQueueCacheDataDirectory;
    
    public RenderManagerInstaller(string renderPresetDirectory, string renderQueueCacheDataDirectory)
    {
        _renderPresetDirectory = renderPresetDirectory;
        _renderQueueCacheDataDirectory = renderQueueCacheDataDirectory;
    }
    
    public override void InstallBindings()
    {
        if(!Container.HasBinding<RenderManager>())
        {
            Container
                .BindInterfacesAndSelfTo<RenderManager>()
                .AsSingle()
                .WithArguments(_renderPresetDirectory, _renderQueueCacheDataDirectory);
        }
    }
}
