/*
 * Registers the studio's shared build-mode services in the dependency container: prefab factories
 * for UI and viewport objects, scene objects looked up in the loaded hierarchy, and a long list of
 * services. Many registrations go through BindInterfacesToIfNotBound with a null-conditional tail,
 * so the scope settings apply only when that helper returns a binding, while plain
 * BindInterfacesTo calls always add one. Bindings marked NonLazy are constructed when the
 * container starts instead of on first request, so those services exist from startup even if
 * nothing resolves them.
 */
using Script.Services;
using Script.Services.FPSReportingService;
using Script.Services.Mapping;
using Script.Supports;
using Script.UI_Script.RecentWidget;
using Script.UI_Script.Viewport;
using Services;
using Studio.Application.Analytics.FPSReporting;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Presentation.Services;
using Studio.Presentation.Utility;
using Studio.Startup.Initialization;
using Studio.Startup.Services;
using Studio.Startup.Utility;
using Zenject;

namespace Studio.Startup.StaticInstallers
{
    public class StudioForAllInstaller : Installer<StudioForAllInstaller>
    {
        public override void InstallBindings()
        {
            // PrefabFactory takes the prefab GameObject passed to Create, instantiates it through
            // the container so its injections run, and returns the named component from the new
            // copy; the recent-list tile, viewport and popup list factories below work the same
            // way.
            Container
                .BindFactory<UnityEngine.GameObject, BrickTexture_Replace, BrickTexture_Replace_Factory>()
                .FromFactory<PrefabFactory<BrickTexture_Replace>>();

            Container
                .BindFactory<UnityEngine.GameObject, BrickTexture_Recent, BrickTexture_Recent_Factory>()
                .FromFactory<PrefabFactory<BrickTexture_Recent>>();

            // The factory takes one string argument and produces the importer from the LDraw files
            // namespace behind the IBrickModelFileImporter contract.
            Container
                .BindFactory<string, IBrickModelFileImporter, IBrickModelFileImporter.Factory>()
                .To<Script.LDrawFiles.BrickModelFileImporter>()
                .AsSingle();

            Container
                .BindFactory<UnityEngine.GameObject, Viewport, Viewport_Factory>()
                .FromFactory<PrefabFactory<Viewport>>();

            Container.BindFactory<UnityEngine.GameObject, SBPopUpList, SBPopUpList_Factory>().FromFactory<PrefabFactory<SBPopUpList>>();

            // GameWorld and Ground are not created here but found as components already present in
            // the scene hierarchy; AsCached reuses the found instance for later resolves.
            Container
                .BindInterfacesAndSelfTo<GameWorld>()
                .FromComponentInHierarchy()
                .AsCached();

            Container
                .BindInterfacesAndSelfTo<Ground>()
                .FromComponentInHierarchy()
                .AsCached();

            // These three managers are bound under their concrete types and interfaces and built
            // at startup by NonLazy.
            Container
                .BindInterfacesAndSelfTo<TutorialManager>()
                .AsSingle()
                .NonLazy();

            Container
                .BindInterfacesAndSelfTo<ReplaceManager>()
                .AsSingle()
                .NonLazy();

            Container
                .BindInterfacesAndSelfTo<GlobalConnectivityManager>()
                .AsSingle()
                .NonLazy();

            Container
                .BindInterfacesToIfNotBound<ITooltipMappingService, TooltipMappingService>()?
                .AsSingle();

            Container
                .BindInterfacesToIfNotBound<ITooltipService, global::Services.TooltipService>()?
                .AsSingle();

            // ReferenceImageService has no if-not-bound guard, so this installer adds it even when
            // another binding exists.
            Container
                .BindInterfacesTo<Script.Services.ReferenceImageService>()
                .AsSingle();

            Container
                .BindInterfacesTo<SelectableTransformService>()
                .AsSingle()
                .NonLazy();

            Container
                .BindInterfacesTo<SelectableHidingService>()
                .AsSingle()
                .NonLazy();

            Container
                .BindInterfacesToIfNotBound<ICheapestColorBrickService, CheapestColorBrickService>()?
                .AsSingle();

            Container
                .BindInterfacesToIfNotBound<ISubmodelService, SubmodelService>()?
                .AsSingle();

            Container
                .BindInterfacesToIfNotBound<ISubmodelInteractionService, SubmodelInteractionService>()?
                .AsSingle();

            Container
                .BindInterfacesToIfNotBound<IRenameableService, RenameableService>()?
                .AsSingle();

            Container
                .BindInterfacesTo<FloatingTooltipForGrabbingPart>()
                .AsSingle();

            Container
                .BindInterfacesTo<FloatingTooltipForSelectedFlexibleSubPart>()
                .AsSingle();

            // The trailing IfNotBound also leaves an existing binding for the same contract in
            // place; the update service and NPS service below use the same pattern.
            Container
                .BindInterfacesToIfNotBound<IThumbnailGenerator, ThumbnailGenerator>()?
                .AsSingle()
                .IfNotBound();

            Container
                .BindInterfacesToIfNotBound<IOutdatedLDrawPartsUpdateService, OutdatedLDrawPartsUpdateService>()?
                .AsSingle()
                .IfNotBound();

            // The FPS reporter receives its config as an extra constructor argument, with the
            // initialization time threshold and temporary context lifetime set here, and NonLazy
            // starts it with the container.
            Container
                .BindInterfacesTo<BuildModeFPSReportingService>()
                .AsSingle()
                .WithArguments(new FPSReportingServiceConfig(initializationTimeThreshold: 6000, temporaryContextLifetime: 1000))
                .NonLazy();

            Container
                .BindInterfacesTo<FeedbackNotificationViewService>()
                .AsSingle();

            Container
                .BindInterfacesToIfNotBound<INPSService, NPSService>()?
                .AsSingle()
                .IfNotBound();

            Container
                .BindInterfacesToIfNotBound<IObjSceneWriterService, ObjSceneWriterService>()?
                .AsSingle();

            // WebTextureCache is registered both as a direct IWebCache<Texture2D> service and,
            // below, as the product of a factory binding.
            Container
                .BindInterfacesToIfNotBound<IWebCache<UnityEngine.Texture2D>, WebTextureCache>()?
                .AsSingle();

            // This factory binding has no if-not-bound form here, so an explicit HasBinding check
            // keeps an earlier factory binding from being duplicated.
            if(!Container.HasBinding<IWebCache<UnityEngine.Texture2D>.Factory>())
            {
                Container
                    .BindFactory<IWebCache<UnityEngine.Texture2D>, IWebCache<UnityEngine.Texture2D>.Factory>()
                    .To<WebTextureCache>()
                    .AsSingle();
            }

            // NonLazy on this null-conditional chain takes effect only when the helper returned a
            // binding.
            Container
                .BindInterfacesToIfNotBound<ILoadedModelColorService, LoadedModelColorService>()?
                .AsSingle()
                .NonLazy();

            Container
                .BindInterfacesToIfNotBound<IFileOpenMessageListener, FileOpenMessageListener>()?
                .AsSingle();

            Container
                .BindInterfacesToIfNotBound<IQueuedFileOpenService, QueuedFileOpenService>()?
                .AsSingle();

            // The sequence gets the default build-mode step order as its constructor argument,
            // which fixes the order its steps run in.
            Container
                .BindInterfacesToIfNotBound<IInitializationSequence, InjectingInitializationSequence>()?
                .AsSingle()
                .WithArguments(DefaultBuildModeInitializationOrder.StepInitializationOrder);

            // Bound without a guard and built at startup by NonLazy, so it exists as soon as the
            // container starts.
            Container
                .BindInterfacesTo<InitializationSequenceService>()
                .AsSingle()
                .NonLazy();

            Container
                .BindInterfacesToIfNotBound<IPartsListWriter, PartsListWriter>()?
                .AsSingle();

            Container
                .BindInterfacesToIfNotBound<IModelThumbnailRenderingService, ModelThumbnailRenderingService>()?
                .AsSingle();

            // The cross-file paster is reachable only through its interfaces, while the
            // copy-and-paste service below is also resolvable by its concrete type and is created
            // at startup.
            Container
                .BindInterfacesTo<CrossFileSubModelPaster>()
                ?.AsSingle();

            Container
                .BindInterfacesAndSelfTo<BuildModeCopyNPasteService>()
                ?.AsSingle()
                .NonLazy();
        }
    }
}
