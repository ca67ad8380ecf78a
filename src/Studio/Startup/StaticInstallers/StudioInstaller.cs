/*
 * Registers the application's services, managers, factories and web API clients in the Zenject
 * container, and runs further installers for loaded files, LDraw reading and writing, common code,
 * connectivity, signals and analytics. Most services are bound as single instances per container.
 * Those marked NonLazy are built when the container starts instead of on first request. Many
 * contracts go through an IfNotBound helper or a HasBinding check, so a binding already present in
 * the container when this installer runs can keep its own implementation instead of the default
 * given here.
 */
using InstructionMaker;
using PartnerTool.LxfmlSupport;
using PartnerTool.LxfmlSupport.SelectionSets;
using Script.InstructionMaker.DataV2;
using Script.Services;
using Script.Services.Mapping;
using Script.Services.WantedLists;
using Script.Supports;
using Services;
using Services.Exporter;
using Services.LDraw;
using Services.LxfmlSupport;
using Studio.Application;
using Studio.Application.Analytics.Context;
using Studio.Application.Configuration;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Services.Backend.Gallery;
using Studio.Application.Services.Collaboration;
using Studio.Application.Services.DataManagement;
using Studio.Application.Services.Info;
using Studio.Application.Services.Physics;
using Studio.BFF.API;
using Studio.Common;
using Studio.Common.Client.Default;
using Studio.Connectivity;
using Studio.Presentation.Services;
using Studio.Presentation.UI.Presenters;
using Studio.Presentation.UI.Views;
using Studio.Startup.Services;
using Studio.Startup.Utility;
using Studio.UI;
using Studio.UI.Handler;
using Unity.Services.Analytics;
using UndoRedo;
using UnityEngine;
using Zenject;
using BFFStatusAPI = Studio.BFF.API.StatusAPI;

#pragma warning disable 108

namespace Studio.Startup.StaticInstallers
{
    /// <summary>
    /// Deriving from Installer of itself lets another installer add these bindings with
    /// Container.Install&lt;StudioInstaller&gt;().
    /// </summary>
    public class StudioInstaller : Installer<StudioInstaller>
    {
        /// <summary>
        /// Registers bindings in call order; apart from the relay configuration asset created
        /// further down, objects are built later, when the container resolves them or, for NonLazy
        /// bindings, when it initializes.
        /// </summary>
        public override void InstallBindings()
        {
            // BindInterfacesTo exposes only the interfaces, so the concrete color library type
            // itself cannot be injected.
            Container.BindInterfacesTo<StudioColorLibrary>().AsSingle();
            
            // Runs before the conditional bindings below, so any contract this nested installer
            // binds already counts as bound when those checks run.
            Container.Install<LoadedFileServiceInstaller>();
            
            // The ?. skips AsSingle, rather than throwing, whenever the helper returns null; the
            // same pattern recurs throughout this method.
            Container.BindInterfacesToIfNotBound<IModelContextService, Script.Services.ModelContextService.ModelContextService>()?.AsSingle();

            // Binding both interfaces and the concrete type lets consumers ask for either, and
            // NonLazy builds it at container start even if nothing requests it.
            Container.BindInterfacesAndSelfTo<BelleMex>().AsSingle().NonLazy();
            // This sets BelleMex's late-dispose position relative to other ILateDisposables.
            // Changing 10 changes which services are still alive while BelleMex is being torn
            // down.
            Container.BindLateDisposableExecutionOrder<BelleMex>(10);

            // Built eagerly together with the other core managers bound just below.
            Container.BindInterfacesAndSelfTo<SelectionManager>().AsSingle().NonLazy();
            
            Container.BindInterfacesAndSelfTo<BelleMexWrapper>().AsSingle().NonLazy();
            
            Container.BindInterfacesAndSelfTo<ViewportsManager>().AsSingle().NonLazy();

            Container.BindInterfacesAndSelfTo<BOMManager>().AsSingle().NonLazy();

            Container.BindInterfacesAndSelfTo<Ins_FontManager>().AsSingle().NonLazy();
            
            // The .NonLazy on the next line only runs when the helper returns a binder, because it
            // is part of the same ?. chain.
            Container.BindInterfacesToIfNotBound<IStepItemDataService, StepItemDataService>()?.AsSingle()
                .NonLazy();

            // AsTransient makes every Create on the factory build a new Bucket.
            Container.BindFactory<Bucket, Bucket_Factory>().AsTransient();
            // This factory takes a Bucket and the initialization data as creation arguments and
            // returns a new BrickPalette each time.
            Container.BindFactory<Bucket, Script.Bucket.BrickPaletteInitializationData, BrickPalette, BrickPalette_Factory>().AsTransient();
            
            //SubModelEdittingManager
            Container.BindInterfacesAndSelfTo<SubModelEditingManager>().AsSingle().NonLazy().IfNotBound();
            // AssemblyManager and TabbarManager have no NonLazy, so each is created on first
            // request and then shared.
            Container.BindInterfacesAndSelfTo<AssemblyManager>().AsSingle();
            
            Container.BindInterfacesAndSelfTo<TabbarManager>().AsSingle();
            
            // Bound by interfaces only and built eagerly.
            Container.BindInterfacesTo<FileSystemService>().AsSingle().NonLazy();

            
            Container.BindInterfacesToIfNotBound<INewPartsUpdatePathList, NewPartsUpdatePathList>()?.AsSingle().NonLazy();

            Container.BindInterfacesToIfNotBound<ICustomPartPathService, CustomPartPathService>()?.AsSingle();

            Container.BindInterfacesToIfNotBound<IViewStack, ViewStack>()?.AsSingle();
            
            Container.BindInterfacesAndSelfTo<TitlebarService>().AsSingle();

            Container.BindInterfacesToIfNotBound<IAppLaunchIDService, AppLaunchIDService>()?.AsSingle();

            Container.BindInterfacesToIfNotBound<IAppVersionService, AppVersionService>()?.AsSingle();

            Container.BindInterfacesToIfNotBound<ISystemInfoService, SystemInfoService>()?.AsSingle();

            Container.BindInterfacesToIfNotBound<IInternetReachabilityService, InternetReachabilityService>()?.AsSingle();

            Container.BindInterfacesToIfNotBound<ISceneLoadingService, SceneLoadingService>()?.AsSingle();

            Container.BindInterfacesToIfNotBound<IModeSwitchStateResetService, ModeSwitchStateResetService>()?.AsSingle();
            
            Container.BindInterfacesToIfNotBound<IStudioFileInfoService, StudioFileInfoService>()?.AsSingle();
            

            //StudioPartRevisionInfoService
            Container.BindInterfacesAndSelfTo<StudioPartRevisionInfoService>().AsSingle();

            // Bound next to the part revision info service it is paired with by name.
            Container.BindInterfacesToIfNotBound<IApplyPartRevisionService, ApplyPartRevisionInfoService>()?.AsSingle();
            
            //BrickModelFileLoader
            Container.BindFactory<IBrickModelFileLoader.InitializationData, IBrickModelFileLoader, IBrickModelFileLoader.Factory>().To<BrickModelFileLoader>().AsSingle();
            // The loader replaces outdated part names, so their service is bound where the loader is made.
            Container.BindInterfacesToIfNotBound<IOutdatedLDrawPartsUpdateService, OutdatedLDrawPartsUpdateService>()?.AsSingle();
            
            //LXFML
            Container.BindInterfacesToIfNotBound<ILxfmlConverter, LxfmlConverter>()?.AsSingle();
            // The LXFML mapping and conversion services are each bound only under the same null
            // check as the converter above.
            Container.BindInterfacesToIfNotBound<ICommunityLDrawMappingService, CommunityLDrawMappingService>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<ILxfmlMappingService, LxfmlMappingService>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<ILDrawPartLxfmlConversionService, LDrawPartLxfmlConversionService>()?.AsSingle();
            // The trailing condition ties this binding to the SelectionSetsService optional
            // feature, with the value true.
            Container.BindInterfacesToIfNotBound<ISelectionSetsService, SelectionSetsService>()?.AsSingle().WhenFeatureFlag(OptionalFeature.SelectionSetsService, true);
            
            //LDrawFileExporter
            Container.BindInterfacesToIfNotBound<ILDrawFileExporter, LDrawFileExporter>()?.AsSingle();
            
            //LDrawModel
            Container.BindInterfacesToIfNotBound<ILDrawEmbeddingService, LDrawEmbeddingService>()?.AsSingle();

            Container.BindInterfacesToIfNotBound<ILDrawCopier, LDrawCopier>()?.AsSingle();
            
            Container.BindInterfacesToIfNotBound<ILDrawModelMeshService, LDrawModelMeshService>()?.AsSingle();

            Container.BindInterfacesToIfNotBound<IMeshGenerationQueueService, MeshGenerationQueueService>()?.AsSingle();

            Container.BindInterfacesToIfNotBound<ILDrawModelFlattener, LDrawModelFlattener>()?.AsSingle();

            // Unlike its neighbours, this flattening service is built at container start.
            Container.BindInterfacesToIfNotBound<IAsyncLDrawModelFlatteningService, AsyncLDrawModelFlatteningService>()?.AsSingle().NonLazy();
            
            Container.BindInterfacesToIfNotBound<ILDrawModelReadinessService, LDrawModelReadinessService>()?.AsSingle();
            
            // The LDraw reader and writer bindings come from their own installers, run at this
            // point in the order.
            Container.Install<LDrawReaderInstaller>();
            Container.Install<LDrawWriterInstaller>();

            Container.BindInterfacesToIfNotBound<ILinkHandler, StudioLinkHandler>()?.AsSingle();
            // The factory ignores the container argument and returns the static
            // ProgressBox.current after calling ProgressBox.Instance with the four values from the
            // initialization data.
            Container.BindFactory<IProgressBox.InitializationData, IProgressBox, IProgressBox.Factory>()
                .FromMethod((_, d) =>
                {
                    ProgressBox.Instance(d.AllowAbort, d.ShowImmediate, d.Depth, d.InitiatorKey);
                    return ProgressBox.current;
                });
            // The check keeps any IAnalyticsService already bound; otherwise the method returns
            // the Unity Analytics singleton and, with no scope given, runs on every resolution.
            if (!Container.HasBinding<IAnalyticsService>())
            {
                Container.Bind<IAnalyticsService>().FromMethod(() => Unity.Services.Analytics.AnalyticsService.Instance);
            }
            // Bound unconditionally, unlike the analytics contract above.
            Container.BindInterfacesTo<UnityAnalyticsService>().AsSingle();

            // The connectivity, collider and physics loading services are all built eagerly when
            // bound here.
            Container.BindInterfacesToIfNotBound<IConnectivityDatabaseService, ConnectivityDatabaseService>()?.AsSingle().NonLazy();
            Container.BindInterfacesToIfNotBound<IColliderDatabaseService, ColliderDatabaseService>()?.AsSingle().NonLazy();
            Container.BindInterfacesToIfNotBound<IPhysicsLoadingService, PhysicsLoadingService>()?.AsSingle().NonLazy();
            
            // The converter class is named through its LDDToLDrawConvert prefix.
            Container.BindInterfacesToIfNotBound<ILDDToLDrawConverter, LDDToLDrawConvert.LDDToLDrawConverter_v5>()?.AsSingle();
            
            Container.BindInterfacesToIfNotBound<ILxfmlConverterManagementService, LxfmlConverterManagementService>()?.AsSingle();
            
            Container.BindInterfacesAndSelfTo<ConnectivityCopier>().AsSingle().NonLazy();
            
            // Keyboard input is the default implementation of the connectivity input contract.
            Container.BindInterfacesToIfNotBound<IConnectivityInput, KeyboardInputService>()?.AsSingle().NonLazy();
            Container.BindInterfacesToIfNotBound<IConnectivityPreferences, ConnectivityPreferencesService>()?.AsSingle().NonLazy();

            // This manager is created lazily, while the model library and path library below are
            // built at container start.
            Container.BindInterfacesAndSelfTo<LoadedModelPartManager>().AsSingle();
            Container.BindInterfacesToIfNotBound<IModelLibrary, ModelLibrary>()?.AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<LDrawPathLibrary>().AsSingle().NonLazy();
            
            Container.BindInterfacesToIfNotBound<IPartOutService, PartOutService>()?.AsSingle();
            
            Container.BindInterfacesToIfNotBound<IBrickConnectivityService, BrickConnectivityService>()?.AsSingle();
            
            Container.BindInterfacesToIfNotBound<IFeedbackNotificationService, FeedbackNotificationService>()?.AsSingle();
            
            Container.BindInterfacesToIfNotBound<ICommandLineArgumentsService, CommandLineArgumentsService>()?.AsSingle();
            
            Container.BindInterfacesToIfNotBound<ISelectedColorService, SelectedColorService>()?.AsSingle();
            
            //RequestClient
            Container.BindInterfacesToIfNotBound<Studio.Common.Client.IRequestClient, DefaultRequestClient>()?.AsSingle();
            
            //APIClient
            Container.BindInterfacesToIfNotBound<Studio.Common.Client.IAPIClient, Studio.Common.Client.APIClient>()?.AsSingle();
            
            //BFF API
            Container.BindInterfacesToIfNotBound<ILEGOSetsAPI, LEGOSetsAPI>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<IGalleryActivitiesAPI, GalleryActivitiesAPI>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<IContentAPI, ContentAPI>()?.AsSingle();
            // BFFStatusAPI is the using alias at the top for Studio.BFF.API.StatusAPI.
            Container.BindInterfacesToIfNotBound<IStatusAPI, BFFStatusAPI>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<IThirdPartyServicesStatusAPI, ThirdPartyServicesStatusAPI>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<IGalleryModelAPI, GalleryModelAPI>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<IPriceGuideAPI, PriceGuideAPI>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<IItemInfoAPI, ItemInfoAPI>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<IWantedListAPI, WantedListAPI>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<IAuthorizationAPI, AuthorizationAPI>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<IMyInventoryAPI, MyInventoryAPI>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<IClientInfoAPI, ClientInfoAPI>()?.AsSingle();
            // ScriptableObject.CreateInstance makes a new in-memory configuration with default
            // field values, and the instance is created while bindings are being installed, only
            // when no configuration is bound yet.
            if (!Container.HasBinding<Studio.Relay.API.IStudioRelayAPIConfiguration>())
            {
                Container.Bind<Studio.Relay.API.IStudioRelayAPIConfiguration>().FromInstance(ScriptableObject.CreateInstance<Relay.API.StudioRelayAPIConfiguration>()).AsSingle();
            }
            // The relay API and the collaboration relay service are bound after the configuration
            // so all three sit together under their own conditions.
            Container.BindInterfacesToIfNotBound<Studio.Relay.API.IRelayServiceAPI, Relay.API.RelayServiceAPI>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<ICollaborationRelayService, CollaborationRelayService>()?.AsSingle();
            
            //InstructionData Related
            Container.BindFactory<Ins_InsData, Ins_InsData.Factory>();
            // These factories take an Ins_InsData as their creation argument and return the
            // collection or page item data built from it.
            Container.BindFactory<Ins_InsData, ContentItemCollectionData, ContentItemCollectionData.Factory>();
            Container.BindFactory<Ins_InsData, Ins_PageItemData, Ins_PageItemData.Factory>();

            Container.BindInterfacesToIfNotBound<IGalleryModelUploaderService, GalleryModelUploaderService>()?.AsSingle();
            
            // This variant also binds the concrete UndoRedoService type along with its interfaces.
            Container.BindInterfacesAndSelfToIfNotBound<IUndoRedoService, UndoRedoService>()?.AsSingle();

            // These installers run after every binding above, so any IfNotBound or HasBinding
            // checks they make see what this method already registered.
            Container.Install<Studio.Common.StudioCommonInstaller>();
            Container.Install<ConnectivityInstaller>();
            Container.Install<StudioSignalBusInstaller>();
            Container.Install<AnalyticsInstaller>();
        }
    }
}
