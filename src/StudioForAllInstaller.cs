/*
 * Registers the scene services, scene components and prefab factories for the studio build view in
 * a Zenject container, and StudioForAllMonoInstaller installs it before its own bindings. Bindings
 * made through ZenjectUtility, or guarded by HasBinding, are skipped when a binding already
 * exists. The plain Container calls always add a binding.
 */
using Script.LDrawFiles;
using Script.Services;
using Script.Services.FPSReportingService;
using Script.Services.Mapping;
using Script.StudioZenject;
using Script.Supports;
using Script.UI_Script.RecentWidget;
using Script.UI_Script.Viewport;
using UnityEngine;
using Zenject;

public class StudioForAllInstaller : Installer<StudioForAllInstaller>
{
  public override void InstallBindings()
  {
    // Each prefab factory takes a prefab GameObject and returns the named component from the
    // instance that Zenject's PrefabFactory creates, so callers choose which prefab to spawn.
    Container.BindFactory<GameObject, BrickTexture_Replace, BrickTexture_Replace_Factory>().FromFactory<PrefabFactory<BrickTexture_Replace>>();
    Container.BindFactory<GameObject, BrickTexture_Recent, BrickTexture_Recent_Factory>().FromFactory<PrefabFactory<BrickTexture_Recent>>();
    // Maps a string argument to an LDrawFileForImport, which callers receive through its
    // interface.
    Container.BindFactory<string, ILDrawFileForImport, ILDrawFileForImport.Factory>().To<LDrawFileForImport>().AsSingle();
    Container.BindFactory<GameObject, Viewport, Viewport_Factory>().FromFactory<PrefabFactory<Viewport>>();
    Container.BindFactory<GameObject, SBPopUpList, SBPopUpList_Factory>().FromFactory<PrefabFactory<SBPopUpList>>();
    // GameWorld and Ground are found as components already placed in the scene hierarchy, and
    // AsCached reuses the found instance for every injection instead of searching again.
    Container.BindInterfacesAndSelfTo<GameWorld>().FromComponentInHierarchy().AsCached();
    Container.BindInterfacesAndSelfTo<Ground>().FromComponentInHierarchy().AsCached();
    // NonLazy creates these managers when the container starts, even if nothing injects them.
    Container.BindInterfacesAndSelfTo<TutorialManager>().AsSingle().NonLazy();
    Container.BindInterfacesAndSelfTo<ReplaceManager>().AsSingle().NonLazy();
    Container.BindInterfacesAndSelfTo<GlobalConnectivityManager>().AsSingle().NonLazy();
    Container.BindInterfacesTo<TooltipService>().AsSingle();
    // The null-conditional call applies AsSingle only when the helper returns a binding, so an
    // existing binding is left unchanged.
    ZenjectUtility.BindInterfacesToIfNotBound<ILoginStartupService, LoginStartupService>(Container)?.AsSingle();
    ZenjectUtility.BindInterfacesToIfNotBound<Studio.DRAVILIX.IBuildingInstructionAPI, Studio.DRAVILIX.BuildingInstructionAPI>(Container)?.AsSingle();
    Container.BindInterfacesTo<ReferenceImageService>().AsSingle();
    Container.BindInterfacesTo<SelectableTransformService>().AsSingle().NonLazy();
    Container.BindInterfacesTo<SelectableHidingService>().AsSingle().NonLazy();
    ZenjectUtility.BindInterfacesToIfNotBound<ICheapestColorBrickService, CheapestColorBrickService>(Container)?.AsSingle();
    ZenjectUtility.BindInterfacesToIfNotBound<ISubmodelService, SubmodelService>(Container)?.AsSingle();
    ZenjectUtility.BindInterfacesToIfNotBound<IRenameableService, RenameableService>(Container)?.AsSingle();
    Container.BindInterfacesTo<FloatingTooltipForGrabbingPart>().AsSingle();
    ZenjectUtility.BindInterfacesToIfNotBound<IThumbnailGenerator, ThumbnailGenerator>(Container)?.AsSingle().IfNotBound();
    ZenjectUtility.BindInterfacesToIfNotBound<IOutdatedLDrawPartsUpdateService, OutdatedLDrawPartsUpdateService>(Container)?.AsSingle().IfNotBound();
    // The reporting service is created once at startup, with a fixed FPSReportingServiceConfig
    // passed as a constructor argument.
    Container.BindInterfacesTo<BuildModeFPSReportingService>().AsSingle().WithArguments(new FPSReportingServiceConfig(6000.0, 1000)).NonLazy();
    Container.BindInterfacesTo<FeedbackNotificationViewService>().AsSingle();
    ZenjectUtility.BindInterfacesToIfNotBound<IObjSceneWriter, ObjSceneWriter>(Container)?.AsSingle();
    ZenjectUtility.BindInterfacesToIfNotBound<IWebCache<Texture2D>, WebTextureCache>(Container)?.AsSingle();
    // This does by hand the same guard the helper calls apply, here for the factory contract, so a
    // factory bound earlier keeps precedence.
    if (!Container.HasBinding<IWebCache<Texture2D>.Factory>())
    {
      Container.BindFactory<IWebCache<Texture2D>, IWebCache<Texture2D>.Factory>().To<WebTextureCache>().AsSingle();
    }
    ZenjectUtility.BindInterfacesToIfNotBound<ILoadedModelColorService, LoadedModelColorService>(Container)?.AsSingle().NonLazy();
  }
}
