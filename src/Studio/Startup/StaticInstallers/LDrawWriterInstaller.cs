/*
 * Registers the LDraw writing services in the dependency container, one writer per element kind,
 * from comments and single lines through primitives and steps up to models and whole MPD files.
 * Each registration goes through BindInterfacesToIfNotBound, and the null-conditional call applies
 * AsSingle only when that helper hands back a binding.
 */
using Services.LDraw.Writer;
using Studio.Startup.Utility;
using Zenject;

namespace Studio.Startup.StaticInstallers
{
    public class LDrawWriterInstaller : Installer<LDrawWriterInstaller>
    {
        public override void InstallBindings()
        {
            // AsSingle makes every resolve of a writer's interfaces in this container share one
            // instance, and the same holds for each writer below.
            Container.BindInterfacesToIfNotBound<ILDrawCommentWriter, LDrawCommentWriter>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawPartWriter, LDrawPartWriter>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawLineWriter, LDrawLineWriter>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawTriangleWriter, LDrawTriangleWriter>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawQuadWriter, LDrawQuadWriter>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawConditionalLineWriter, LDrawConditionalLineWriter>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawPrimitiveWriter, LDrawPrimitiveWriter>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawStepWriter, LDrawStepWriter>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawModelWriter, LDrawModelWriter>()?
                .AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawMpdFileWriter, LDrawMpdFileWriter>()?
                .AsSingle();
        }
    }
}
