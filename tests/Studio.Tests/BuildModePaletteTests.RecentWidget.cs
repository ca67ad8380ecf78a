/*
 * Builds, inside the partial test class's container, every binding the recent-parts window
 * reaches: the filled preference assets, path records, the colour library, the palette database
 * and the LDraw reading and mesh services. It then creates the window from the start's prefab and
 * sends two parts through the add-to-recent menu action, waiting each time until the new part
 * heads the grid. While those frames run, a log callback collects engine exceptions whose stack
 * trace mentions RecentWidget. The finally block unhooks that callback and disposes the
 * asynchronous flattening service even if a wait fails. The assertions need no collected
 * exceptions, six cells, and the newest colour first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Script.Bucket;
using Script.Services;
using Script.Supports;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Script.UI_Script.RecentWidget;
using Studio.Application.Preferences;
using Studio.Start;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    public partial class BuildModePaletteTests
    {
        /// <summary>
        /// After a part is placed and one pasted (each then joins the recent parts as
        /// DragDropBrick and the paste join them), the start's recent-parts window keeps a cell for
        /// each of its grid's places, the newest parts first, and its frames throw nothing.
        /// </summary>
        [Fact]
        public void RecentPartsWindow_KeepsItsCellsAfterAPartIsPlacedAndOnePasted()
        {
            // The directory that holds the empty file written here is the root for every folder
            // the services below read or write, so they all stay inside the test's own files.
            var folder = Path.GetDirectoryName(_files.Write("Recent", ""));
            // This DataFolders instance is passed to each SceneBuilder.FillSerializedFields call
            // below, which fills the scriptable objects' serialized fields.
            var folders = new DataFolders(Path.Combine(folder, "Folders"), "http://127.0.0.1:9");
            var appearance = ScriptableObject.CreateInstance<AppearancePreferences>();
            SceneBuilder.FillSerializedFields(appearance, folders);
            // BindRecentParts gets the filled appearance asset, and the container is then rebound
            // to that same instance.
            BindRecentParts(appearance);
            _container.Rebind<IAppearancePreferences>().FromInstance(appearance);
            // As StudioInstaller, StudioForAllInstaller and the build-mode preferences' installer bind them.
            var data = Path.Combine(System.AppContext.BaseDirectory, "Data");
            // Only the shipped data comes from beside the test binaries (AppDirectory and the
            // ldraw home under it); current, custom-parts, update and new-parts folders all sit
            // under the test root.
            _container.Rebind<StudioPath.AppDirectory>().FromInstance(new StudioPath.AppDirectory(data));
            _container.Rebind<StudioPath.CurrentDirectory>().FromInstance(new StudioPath.CurrentDirectory(folder));
            _container.Rebind<StudioPath.CustomPartsDirectory>().FromInstance(new StudioPath.CustomPartsDirectory(Path.Combine(folder, "CustomParts")));
            _container.Rebind<StudioPath.LDrawHomeDirectory>().FromInstance(new StudioPath.LDrawHomeDirectory(Path.Combine(data, "ldraw")));
            _container.Rebind<IPovRayApplicationPaths>().FromInstance(new ShippedDataTests.TestPovRayPaths(folder));
            _container.Rebind<Studio.Application.Configuration.IFeatureFlags>().FromInstance(new Studio.Application.Configuration.FeatureFlags());
            _container.Rebind<Studio.Application.Services.Info.ISystemInfoService>().To<Studio.Application.Services.Info.SystemInfoService>().AsSingle();
            _container.Rebind<StudioPathInfoManager>().AsSingle();
            // The colour library is built by hand from the custom colour folder, the shipped data,
            // the cached data directory and the file-system service, all resolved from this
            // container. It is initialized before it is bound, so every consumer receives the same
            // already-initialized instance.
            var colours = new StudioColorLibrary(new StudioPath.CustomColorDirectory(folder), new StudioPath.AppDirectory(data), _container.Resolve<StudioPath.CachedApplicationDataDirectory>(), _container.Resolve<IFileSystemService>());
            colours.Initialize();
            _container.Rebind<IColorLibrary>().FromInstance(colours);
            _container.Rebind<INewPartsUpdatePathList>().FromInstance(new NewPartsUpdatePathList(new StudioPath.NewPartsUpdatesDirectory(Path.Combine(folder, "Updates"))));
            _container.Rebind<ICustomPartPathService>().To<CustomPartPathService>().AsSingle();
            // Transient: each Create call builds a new BrickPalette from a Bucket and its
            // initialization data.
            _container.BindFactory<Bucket, BrickPaletteInitializationData, BrickPalette, BrickPalette_Factory>().AsTransient();
            // One shared PaletteDataBase, bound to itself and its interfaces; WithArguments passes
            // it the contests and collection-parts folders under the test root.
            _container.BindInterfacesAndSelfTo<PaletteDataBase>().AsSingle().WithArguments(Path.Combine(folder, "contests"), Path.Combine(folder, "My Collection Parts"));
            // Recent-part cells are made from a prefab GameObject through PrefabFactory, so each
            // cell is an instance of the prefab it is given.
            _container.BindFactory<GameObject, BrickTexture_Recent, BrickTexture_Recent_Factory>().FromFactory<PrefabFactory<BrickTexture_Recent>>();
            _container.Rebind<StudioPath.NewPartsDirectory>().FromInstance(new StudioPath.NewPartsDirectory(Path.Combine(folder, "NewParts")));
            Studio.Startup.StaticInstallers.LDrawReaderInstaller.Install(_container);
            _container.Rebind<LDrawPathLibrary>().AsSingle();
            _container.Rebind<Script.Supports.IModelLibrary>().To<ModelLibrary>().AsSingle();
            _container.Rebind<Services.LDraw.ILDrawModelFlattener>().To<Services.LDraw.LDrawModelFlattener>().AsSingle();
            _container.Rebind<IMeshGenerationQueueService>().To<MeshGenerationQueueService>().AsSingle();
            _container.Rebind<Services.LDraw.IAsyncLDrawModelFlatteningService>().To<Services.LDraw.AsyncLDrawModelFlatteningService>().AsSingle();
            // The material configuration is filled the same way as the preference assets and is
            // bound only through its interfaces.
            var materials = ScriptableObject.CreateInstance<Studio.Presentation.Configuration.BrickMaterialConfiguration>();
            SceneBuilder.FillSerializedFields(materials, folders);
            _container.BindInterfacesTo<Studio.Presentation.Configuration.BrickMaterialConfiguration>().FromInstance(materials);
            _container.BindInterfacesTo<Studio.Presentation.Services.BrickMaterialServiceBuildMode>().AsSingle();
            _container.BindInterfacesTo<Services.LDraw.LDrawModelMeshService>().AsSingle();
            var preferences = ScriptableObject.CreateInstance<RecentWidgetPreferences>();
            SceneBuilder.FillSerializedFields(preferences, folders);
            // A window of three by two tiles (20 + 80 per column + 2, 60 + 80 per row + 2), not at its default place.
            (preferences.Width.Value, preferences.Height.Value, preferences.PosX.Value) = (262, 222, 1);
            // The window reads this instance, so the size set above decides how many cells its
            // grid lays out.
            _container.Rebind<IRecentWidgetPreferences>().FromInstance(preferences);
            // This call comes after every explicit binding and lists each type the window and its
            // services are built from.
            MenuHandlerTests.BindNothingForTheOtherServicesOf(_container, typeof(PaletteDataBase), typeof(BrickPalette), typeof(Services.LDraw.AsyncLDrawModelFlatteningService), typeof(RecentWidget), typeof(BrickTexture_Recent), typeof(SBPopupListRoot), typeof(Studio.Presentation.Services.BrickMaterialServiceBuildMode), typeof(Services.LDraw.LDrawModelMeshService), typeof(MeshGenerationQueueService));
            // The path library is initialized only after the container is complete and before any
            // part is added.
            _container.Resolve<LDrawPathLibrary>().Initialize();
            EngineScene.BuildUIRoot();
            // The world the parts' pictures are drawn in, as the start builds it beside the palette, and the start's prefabs.
            Resources.AssetSource = (path, type) => SceneBuilder.PrefabAsset(path, type, null);
            var world = new GameObject("RenderTextureWorld");
            // The world stays inactive while its camera field is set and it is injected, because a
            // component added to an inactive object gets no Awake until activation. Switching it
            // on then runs its callbacks with both already in place.
            world.SetActive(false);
            SceneBuilder.Set(world.AddComponent<RenderTextureWorld>(), "_camera", new GameObject("Camera").AddComponent<Camera>());
            _container.InjectGameObject(world);
            world.SetActive(true);
            // Creating the window through the container fills its injected members from the
            // bindings above.
            var widget = _container.InstantiatePrefabForComponent<RecentWidget>(Resources.CreatePrefab("RecentWidget", Prefabs.ByField["RecentWidget"]));
            var errors = new List<string>();
            // Only exception-level entries whose trace contains RecentWidget are kept; every add
            // is made under a lock on the list.
            UnityEngine.Application.LogCallback onLog = (message, trace, type) => { if (type == LogType.Exception && trace?.Contains("RecentWidget") == true) lock (errors) errors.Add(message + trace); };
            UnityEngine.Application.logMessageReceived += onLog;
            try
            {
                // A part placed from the palette, then a pasted one, each a library part's model.
                foreach (var (name, colour) in new[] { ("brick2x2.dat", 1), ("plate2x2.dat", 4) })
                {
                    // Each part's model file name equals its part name: the brick gets colour code
                    // 1 and the plate colour code 4.
                    var part = new LDrawPart { PartName = name, Model = new LDrawModel { FileName = name }, ColorCode = colour };
                    BelleMexWrapper.Instance.addBrick(part);
                    // The selection is cleared and then holds only the part just added, so the
                    // menu action adds exactly that part to the recent list.
                    SelectionManager.Instance.clearSelection();
                    SelectionManager.Instance.addToSelection(part);
                    MenuHandler.HandleAddSelectedBricksToRecent();
                    // Until the window shows the part's picture in its first cell, named after it.
                    EngineScene.RunFramesUntil(() => widget.transform.Find("Panel/Grid").Cast<Transform>().FirstOrDefault()?.name == name);
                }
            }
            finally
            {
                // The callback is a static event subscription, so it is removed even when a wait
                // throws, and it does not outlive this test.
                UnityEngine.Application.logMessageReceived -= onLog;
                ((System.IDisposable)_container.Resolve<Services.LDraw.IAsyncLDrawModelFlatteningService>()).Dispose();
            }

            // Distinct merges exceptions repeated over several frames, so each appears once in the
            // failure message.
            Assert.True(errors.Count == 0, string.Join("\n----\n", errors.Distinct()));
            var cells = widget.transform.Find("Panel/Grid").GetComponent<UIGrid>().GetChildList();
            // Six is the three-by-two grid that the window size allows. All six cells are kept
            // even though only two parts were added.
            Assert.Equal(6, cells.Count);
            // The plate, added second with colour 4, comes before the brick with colour 1: the
            // newest part takes the first cell.
            Assert.Equal(new[] { 4, 1 }, cells.Take(2).Select(cell => cell.GetComponent<BrickTexture_Recent>().BucketItem.ColorCode));
        }
    }
}
