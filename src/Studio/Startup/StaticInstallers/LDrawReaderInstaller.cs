/*
 * Registers the LDraw reading services in the dependency container, one reader per element kind,
 * from comments and single lines through primitives and steps up to models and whole MPD files.
 * Each registration goes through BindInterfacesToIfNotBound, and the null-conditional call applies
 * AsSingle only when that helper hands back a binding.
 */
using Services.LDraw.Reader;
using Studio.Startup.Utility;
using Zenject;

namespace Studio.Startup.StaticInstallers
{
    public class LDrawReaderInstaller : Installer<LDrawReaderInstaller>
    {
        public override void InstallBindings()
        {
            // AsSingle makes every resolve of a reader's interfaces in this container share one
            // instance, and the same holds for each reader below.
            Container.BindInterfacesToIfNotBound<ILDrawCommentReader, LDrawCommentReader>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawPartReader, LDrawPartReader>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawLineReader, LDrawLineReader>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawTriangleReader, LDrawTriangleReader>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawQuadReader, LDrawQuadReader>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawConditionalLineReader, LDrawConditionalLineReader>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawPrimitiveReader, LDrawPrimitiveReader>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawStepReader, LDrawStepReader>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawModelReader, LDrawModelReader>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawMpdFileReader, LDrawMpdFileReader>()?
                .AsSingle();
        }
    }
}
