/*
 * Registers the studio's services, factories and API clients in one Zenject container and then
 * passes that container to the common, connectivity and signal-bus installers, in that order. Most
 * services are single instances, and those marked NonLazy are built as soon as the container
 * starts rather than on first request. The IfNotBound variants leave an interface alone when an
 * earlier binding already exists, so a host container can supply its own version. Where such a
 * call can return null, the ?. skips the scope settings that follow.
 */
using PriviNex.Studio.Connectivity.Runtime;
using PriviNex.Studio.DRAVILIX;
using PriviNex.Studio.UI;
using Script.Bucket;
using Script.Common.Client.Applicaiton;
using Script.LDraw;
using Script.Physics;
using Script.Services;
using Script.Services.Info;
using Script.Services.ModelContextService;
using Script.StudioZenject;
using Script.Supports;
using Studio.BFF.API;
using Studio.Common;
using Studio.Common.Client;
using Studio.Common.Client.Default;
using Studio.Connectivity;
using Studio.UI;
using Unity.Services.Analytics;
using UnityEngine;
using Zenject;

public class StudioInstaller : Installer<StudioInstaller>
{
    public override void InstallBindings()
    {
		Container.BindInterfacesAndSelfTo<ColorLibrary>().AsSingle();
		
		// Its bindings land before the IfNotBound calls below, so any of those interfaces it
		// already binds keeps its binding.
		LoadedFileServiceInstaller.Install(Container);
        Container.BindInterfacesToIfNotBound<IModelContextService, ModelContextService>()?.AsSingle();
        Container.BindInterfacesAndSelfTo<BelleMex>().AsSingle().NonLazy();
        // Zenject runs LateDispose in ascending order with a default of 0, so BelleMex's
        // LateDispose runs after those of default-ordered services.
        Container.BindLateDisposableExecutionOrder<BelleMex>(10);
        Container.BindInterfacesAndSelfTo<SelectionManager>().AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<BelleMexWrapper>().AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<BOMManager>().AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<Ins_FontManager>().AsSingle().NonLazy();
        // Each Create call on a transient factory builds a new object rather than reusing one.
        Container.BindFactory<Bucket, Bucket_Factory>().AsTransient();
        // BrickPalette_Factory takes a Bucket and a BrickPaletteInitializationData at each call
        // and returns a BrickPalette.
        Container.BindFactory<Bucket, BrickPaletteInitializationData, BrickPalette, BrickPalette_Factory>().AsTransient();
        // IfNotBound comes last in this chain, so the whole binding is skipped when
        // SubModelEditingManager is already bound.
        Container.BindInterfacesAndSelfTo<SubModelEditingManager>().AsSingle().NonLazy().IfNotBound();
        Container.BindInterfacesAndSelfTo<AssemblyManager>().AsSingle();
        Container.BindInterfacesAndSelfTo<TabbarManager>().AsSingle();
        // Without Self, FileSystemService can only be resolved through the interfaces it
        // implements, not by its concrete type.
        Container.BindInterfacesTo<FileSystemService>().AsSingle().NonLazy();
        Container.BindInterfacesToIfNotBound<ISaveLoginInfoService, SaveLoginInfoService>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<INewPartsUpdatePathList, NewPartsUpdatePathList>()?.AsSingle().NonLazy();
        Container.BindInterfacesToIfNotBound<IViewStack, ViewStack>()?.AsSingle();
        Container.BindInterfacesAndSelfTo<TitlebarService>().AsSingle();
        Container.BindInterfacesToIfNotBound<IAppLaunchIDService, AppLaunchIDService>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<IAppVersionService, AppVersionService>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<ISystemInfoService, SystemInfoService>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<IStudioFileInfoService, StudioFileInfoService>()?.AsSingle();
        Container.BindInterfacesAndSelfTo<StudioPartRevisionInfoService>().AsSingle();
        // Callers receive ILDrawFileLoader instances from ILDrawFileLoader.Factory, built as
        // LDrawFileLoader from the InitializationData passed in.
        Container.BindFactory<ILDrawFileLoader.InitializationData, ILDrawFileLoader, ILDrawFileLoader.Factory>().To<LDrawFileLoader>().AsSingle();
        Container.BindInterfacesToIfNotBound<IURLOpener, URLOpener>()?.AsSingle();
        // The HasBinding check leaves an IAnalyticsService supplied by an earlier installer in
        // place.
        if (!Container.HasBinding<IAnalyticsService>())
        {
	        // The lambda runs when the binding is resolved, not at install time. With no scope
	        // given, it reads AnalyticsService.Instance again on each resolve.
	        Container.Bind<IAnalyticsService>().FromMethod(() => AnalyticsService.Instance);
        }
        // Bound without an IfNotBound check, so this binding is added in every case.
        Container.BindInterfacesTo<UnityAnalyticsService>().AsSingle();
        Container.BindInterfacesToIfNotBound<IConnectivityDatabaseService, ConnectivityDatabaseService>()?.AsSingle().NonLazy();
        Container.BindInterfacesToIfNotBound<IColliderDatabaseService, ColliderDatabaseService>()?.AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<TemporaryPhysicsService>()?.AsSingle().NonLazy();
        Container.BindInterfacesToIfNotBound<IConnectivityInput, KeyboardInputService>()?.AsSingle().NonLazy();
        Container.BindInterfacesToIfNotBound<IConnectivityPreferences, ConnectivityPreferencesService>()?.AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<LoadedModelPartManager>().AsSingle();
        Container.BindInterfacesToIfNotBound<IModelLibrary, ModelLibrary>()?.AsSingle().NonLazy();
        Container.BindInterfacesToIfNotBound<IFeedbackNotificationService, FeedbackNotificationService>()?.AsSingle();
        
        // These request and API clients use IfNotBound, so an earlier binding for any of their
        // interfaces replaces the default here.
        Container.BindInterfacesToIfNotBound<IRequestClient, DefaultRequestClient>()?.AsSingle();
       
        Container.BindInterfacesToIfNotBound<IAPIClient, APIClient>()?.AsSingle();
        
        Container.BindInterfacesToIfNotBound<ILEGOSetsAPI, LEGOSetsAPI>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<IGalleryActivitiesAPI, GalleryActivitiesAPI>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<IContentAPI, ContentAPI>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<IStatusAPI, StatusAPI>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<IThirdPartyServicesStatusAPI, ThirdPartyServicesStatusAPI>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<IGalleryModelAPI, GalleryModelAPI>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<IPriceGuideAPI, PriceGuideAPI>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<IItemInfoAPI, ItemInfoAPI>()?.AsSingle();
        
        Container.BindInterfacesToIfNotBound<IWantedListAPI, WantedListAPI>()?.AsSingle();
        
        // These installers get the same container and add their bindings after all of the ones
        // above.
        StudioCommonInstaller.Install(Container);
        ConnectivityInstaller.Install(Container);
        
        StudioSignalBusInstaller.Install(Container);
    }
}
