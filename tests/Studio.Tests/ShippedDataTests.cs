/*
 * Runs the jobs that read the shipped data against a Zenject container that belongs to an engine
 * scene. The path settings point at the repo's Data folder, and every writable folder lives under
 * a fresh temporary work folder. Tests build their input with Open, which writes a small LDraw
 * file, loads it through the model file loader factory and pumps engine frames until the parts'
 * models are read, then makes it the loaded file. Helpers bind the connectivity services, the
 * palettes or a loopback parts-update server on demand, after the constructor's base bindings.
 * Dispose tears down the scene and deletes the work folder, and the "Engine" collection keeps
 * these tests from running in parallel with others in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using PartnerTool.LxfmlSupport;
using PriviNex.PartUtils;
using Script.Services;
using Services;
using SolsaRio;
using Studio.Application.Configuration;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Services.DataManagement;
using Studio.Common.Client;
using Studio.Common.Client.Default;
using Studio.Startup.Initialization.Steps;
using Studio.Startup.StaticInstallers;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>
    /// The jobs that read the shipped data folder, with the path settings pointing at the repo's
    /// Data/ and the services bound as the installers bind them.
    /// </summary>
    [Collection("Engine")]
    public partial class ShippedDataTests : IDisposable
    {
        /// <summary>
        /// Computed once per process by walking up from the test binaries to the project file, then
        /// into its Data folder.
        /// </summary>
        private static readonly string s_Data = FindDataFolder();
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder; the "N" format
        /// gives 32 hex digits with no hyphens, which keeps the name safe as a path.
        /// </summary>
        private readonly string _work = Path.Combine(Path.GetTempPath(), "ShippedDataTests_" + Guid.NewGuid().ToString("N"));
        private readonly EngineScene _scene = new EngineScene();
        private readonly DiContainer _container;

        /// <summary>
        /// Bindings mirror the installers: first the installer-made services, then the folder
        /// settings, then the services that read them, then eager resolves that load data before
        /// any test body runs.
        /// </summary>
        public ShippedDataTests()
        {
            Directory.CreateDirectory(_work);
            _container = _scene.Container;
            StudioSignalBusInstaller.Install(_container);
            LoadedFileServiceInstaller.Install(_container);
            LDrawReaderInstaller.Install(_container);
            // Read-only inputs come from the repo: the app directory is Data, app data is
            // Data/data and the LDraw home is Data/ldraw.
            _container.Bind<StudioPath.AppDirectory>().FromInstance(new StudioPath.AppDirectory(s_Data));
            _container.Bind<StudioPath.AppDataDirectory>().FromInstance(new StudioPath.AppDataDirectory(Path.Combine(s_Data, "data")));
            _container.Bind<StudioPath.LDrawHomeDirectory>().FromInstance(new StudioPath.LDrawHomeDirectory(Path.Combine(s_Data, "ldraw")));
            // Every folder the program may write to (new parts, updates, cache, custom parts and
            // colours) sits under the work folder, so a test never changes the repo's Data.
            _container.Bind<StudioPath.NewPartsDirectory>().FromInstance(new StudioPath.NewPartsDirectory(Path.Combine(_work, "NewParts")));
            _container.Bind<StudioPath.NewPartsUpdatesDirectory>().FromInstance(new StudioPath.NewPartsUpdatesDirectory(Path.Combine(_work, "Updates")));
            // The cache folder is the work folder itself, so the thumbnail-angle test finds
            // customRenderRotationInfo.txt directly under it.
            _container.Bind<StudioPath.CachedApplicationDataDirectory>().FromInstance(new StudioPath.CachedApplicationDataDirectory(_work));
            _container.Bind<StudioPath.CustomPartsDirectory>().FromInstance(new StudioPath.CustomPartsDirectory(Path.Combine(_work, "CustomParts")));
            _container.Bind<StudioPath.CustomColorDirectory>().FromInstance(new StudioPath.CustomColorDirectory(Path.Combine(_work, "CustomColors")));
            _container.Bind<IFeatureFlags>().FromInstance(new FeatureFlags());
            _container.BindInterfacesAndSelfTo<FileSystemService>().AsSingle().NonLazy();
            _container.BindInterfacesTo<NewPartsUpdatePathList>().AsSingle();
            _container.BindInterfacesTo<CustomPartPathService>().AsSingle();
            _container.BindInterfacesTo<StudioColorLibrary>().AsSingle();
            _container.BindInterfacesAndSelfTo<PartInfoService>().AsSingle();
            _container.BindInterfacesAndSelfTo<LDrawPathLibrary>().AsSingle();
            _container.BindInterfacesAndSelfTo<ModelLibrary>().AsSingle();
            // Open creates its loader through this factory, one per opened file.
            _container.BindFactory<IBrickModelFileLoader.InitializationData, IBrickModelFileLoader, IBrickModelFileLoader.Factory>().To<BrickModelFileLoader>().AsSingle();
            // LocalRepository takes its version file as a ScriptableObject path asset rather than
            // a string, so one is created and pointed at Data/version.txt.
            var versionFile = ScriptableObject.CreateInstance<Studio.Common.Path.AbsolutePath>();
            versionFile.FullPath = Path.Combine(s_Data, "version.txt");
            _container.BindInterfacesAndSelfTo<LocalRepository>().AsSingle().WithArguments(versionFile);
            _container.Bind<StudioPath.CurrentDirectory>().FromInstance(new StudioPath.CurrentDirectory(_work));
            // Both the root and the temporary render folder are the work folder; the binary and
            // ini paths stay null.
            _container.Bind<IPovRayApplicationPaths>().FromInstance(new TestPovRayPaths(_work));
            _container.BindInterfacesTo<Studio.Application.Services.Info.SystemInfoService>().AsSingle();
            _container.BindInterfacesAndSelfTo<StudioPathInfoManager>().AsSingle();
            // A viewport manager built with no collaborators, for services that only need one to
            // resolve.
            _container.Bind<ViewportsManager>().FromInstance(new ViewportsManager(null, null, null));
            _container.BindInterfacesTo<InstructionMaker.StepItemDataService>().AsSingle();
            _container.BindInterfacesAndSelfTo<LDrawConverter_V70>().AsSingle();
            _container.BindInterfacesAndSelfTo<LDDToLDrawConvert.LDDToLDrawConverter_v5>().AsSingle();
            _container.BindInterfacesTo<CommunityLDrawMappingService>().AsSingle();
            // Resolving these forces their construction now, so any failure to read the shipped
            // data surfaces in the constructor rather than midway through a test.
            _container.Resolve<FileSystemService>();
            _container.Resolve<StudioPathInfoManager>();
            // The local repository reads its data only on Initialize, which a plain resolve does
            // not call.
            _container.Resolve<LocalRepository>().Initialize();
            _container.Resolve<InstructionMaker.IStepItemDataService>();
            ((StudioColorLibrary)_container.Resolve<IColorLibrary>()).Initialize();
        }

        /// <summary>
        /// The scene is disposed before the folder is deleted, so nothing in the scene still uses
        /// files under it.
        /// </summary>
        public void Dispose()
        {
            _scene.Dispose();
            // The recursive delete removes everything the test wrote, including update folders and
            // CSV output.
            Directory.Delete(_work, true);
        }

        [Fact]
        public void OpenModel_GivesTheShippedPartsTheirShapesAndColours()
        {
            // Colour 4 and colour 47 are looked up in the shipped colour library; the plate sits 8
            // units above the brick's origin.
            var file = Open("parts.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat",
                "1 47 0 -8 0 1 0 0 0 1 0 0 0 1 plate2x4.dat");

            // Only direct part references are taken, in file order, so index 0 is the brick and
            // index 1 the plate.
            var parts = file.ActiveModel.Steps.SelectMany(s => s.SubPrimitives).OfType<LDrawPart>().ToList();
            // Each part is read from the library's file: a box of six faces.
            Assert.Equal("Brick 2 x 2", parts[0].Model.Description);
            // Faces counts every non-part primitive through all levels of sub-parts, so 6 means
            // the part resolves to exactly six faces.
            Assert.Equal(6, Faces(parts[0].Model));
            Assert.Equal(6, Faces(parts[1].Model));
            Assert.Equal("Red", parts[0].LDrawColor.ColorName);
            // Colour 47's category name is what the shipped colour data gives it.
            Assert.Equal("Transparent Colors", parts[1].LDrawColor.CategoryName);
        }

        [Fact]
        public void SaveAsIo_WritesModelLxfmlWithTheShippedDesignIdsAndVersion()
        {
            // A single red 2 x 2 brick, whose LDraw name and colour the converter maps to a design
            // id.
            var file = Open("parts.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat");

            // The entry the .io archive holds as model.lxfml.
            var document = _container.Resolve<LDrawConverter_V70>().ConvertLDrawToLXFML(file, file.ActiveModel.ModelName);

            // The Application element carries the version attributes the converter writes.
            var application = (System.Xml.XmlElement)document.GetElementsByTagName("Application")[0];
            Assert.Equal("1.0.0", application.GetAttribute("versionMajor"));
            Assert.Equal("1", application.GetAttribute("versionMinor"));
            var brick = (System.Xml.XmlElement)document.GetElementsByTagName("Brick")[0];
            // Only the first Brick element is checked, as the model holds one part.
            Assert.Equal("90001", brick.GetAttribute("designID"));
        }

        [Fact]
        public void OpenLxfml_GivesTheShippedPartsBackTheirLDrawNamesAndColours()
        {
            // A white plate is written out to LXFML on disk and converted back, so the test covers
            // both directions through files.
            var file = Open("parts.ldr", "1 15 0 0 0 1 0 0 0 1 0 0 0 1 plate2x4.dat");
            var lxfml = Path.Combine(_work, "parts.lxfml");
            _container.Resolve<LDrawConverter_V70>().ConvertLDrawToLXFML(file, "parts").Save(lxfml);

            var ldr = _container.Resolve<LDDToLDrawConvert.LDDToLDrawConverter_v5>().ConvertLxfToLdr(lxfml, CancellationToken.None);

            // Single requires exactly one line of type 1 in the converted text; none or several
            // make it throw.
            var part = ldr.Split('\n').Single(line => line.StartsWith("1 "));
            Assert.StartsWith("1 15 ", part);
            // Trim drops a trailing carriage return that Split('\n') leaves on the line.
            Assert.EndsWith("plate2x4.dat", part.Trim());
        }

        [Fact]
        public void ExportLxfml_MapsTheShippedPartsAndAssemblyToDesignIds()
        {
            var mapping = _container.Resolve<ICommunityLDrawMappingService>();

            // The mapping goes one way by LDraw name plus colour and the other way by design id,
            // which may name an assembly file.
            Assert.Equal("90001", mapping.LDrawIdToLxfml("brick2x2.dat", 4));
            Assert.Equal("hingeassy.dat", mapping.LxfmlToLDrawId("90007"));
        }

        [Fact]
        public void PartsList_NamesTheShippedPartsWithElementIdsAndColours()
        {
            // Two red 2 x 2 bricks at different places and one white 1 x 2 brick, so the list must
            // merge identical parts into one row.
            var file = Open("parts.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat",
                "1 4 40 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat",
                "1 15 0 -24 0 1 0 0 0 1 0 0 0 1 brick1x2.dat");
            // These are bound after Open because only the parts-list tests need them; the meta
            // info service is null, so only the shipped data supplies the columns.
            _container.BindInterfacesTo<Script.Services.WantedLists.PartOutService>().AsSingle();
            _container.Bind<Studio.Application.Services.Backend.IBrickMetaInfoService>().FromInstance(null);
            _container.BindInterfacesTo<PartsListWriter>().AsSingle();
            var csv = Path.Combine(_work, "parts.csv");

            // WriteAsync only advances as engine frames run, so it is driven by
            // RunFramesUntilDone.
            RunFramesUntilDone(_container.Resolve<IPartsListWriter>().WriteAsync(csv));

            var rows = File.ReadAllLines(csv);
            // The two red bricks share one row, so rows are keyed by part and colour rather than
            // by placement.
            Assert.Contains("sbrick2x2,900102,brick2x2.dat,Brick 2 x 2,2,4,Red,Solid Colors,2,2.1", rows);
            Assert.Contains("sbrick1x2,900204,brick1x2.dat,Brick 1 x 2,4,15,White,Solid Colors,1,1.1", rows);
        }

        [Fact]
        public void PartsList_QuotesTheCommaInTheDescriptionOfAPartThatIsNoMarketplaceItem()
        {
            // A part file of the user's own beside the model, which the open makes the parts' current folder.
            File.WriteAllLines(Path.Combine(_work, "wedge.dat"), new[] { "0 Wedge, Custom", "0 Name: wedge.dat", "3 16 0 0 0 20 0 0 0 0 20" });
            // Setting the open directory lets the library find wedge.dat beside the model file in
            // the work folder.
            _container.Resolve<LDrawPathLibrary>().CurrentOpenDirectoryPath = _work;
            Open("custom.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 wedge.dat");
            _container.BindInterfacesTo<Script.Services.WantedLists.PartOutService>().AsSingle();
            _container.Bind<Studio.Application.Services.Backend.IBrickMetaInfoService>().FromInstance(null);
            _container.BindInterfacesTo<PartsListWriter>().AsSingle();
            var csv = Path.Combine(_work, "custom.csv");

            RunFramesUntilDone(_container.Resolve<IPartsListWriter>().WriteAsync(csv));

            // With no marketplace or element ids the id fields stay empty, and the comma forces
            // the description into double quotes so the CSV keeps its column count.
            Assert.Contains(",,wedge.dat,\"Wedge, Custom\",,4,Red,Solid Colors,1,", File.ReadAllLines(csv));
        }

        [Fact]
        public void Split_KnowsThePlateThatSplitsIntoSmallerPlates()
        {
            var database = ScriptableObject.CreateInstance<SplitMergeDatabase>();

            // The database is a ScriptableObject filled from the shipped CSV, not from the
            // container.
            database.LoadFromCsv(Path.Combine(s_Data, "data", "SplitMerge.csv"));

            // CanSplit takes a selection of parts; here each list holds a single freshly made
            // part.
            Assert.True(database.CanSplit(new List<LDrawPart> { new LDrawPart("plate2x4.dat") }));
            Assert.False(database.CanSplit(new List<LDrawPart> { new LDrawPart("plate2x2.dat") }));
        }

        [Fact]
        public void PartGridCompare_WithoutArgs_MatchesAnEqualGridUnturned()
        {
            // The shipped split of plate2x4.dat: two plate2x2.dat cells side by side, no masks.
            var units = new List<string> { "plate2x2.dat" };
            // The grid is 2 by 1 by 1 cells of plate2x2.dat, with a 40 x 8 x 40 cell size and
            // empty names.
            var grid = new PartGrid("", "", 2, 1, 1, units, new Vector3(40, 8, 40));

            // An identical grid matches with a rotation degree of 0, meaning no turn was needed.
            Assert.True(grid.CompareTo(new PartGrid("", "", 2, 1, 1, units, new Vector3(40, 8, 40)), out var degree));
            Assert.Equal(0, degree);
        }

        [Fact]
        public void ConnectivityAsText_TheShippedHingeReadsBackAsWritten()
        {
            // The shipped hinge of the hinge top is written to text and read back.
            var (hinge, read) = ShippedConnectivityReadBackAsText<Studio.Connectivity.Hinge>("hingetop.dat");

            // The fields are compared as one tuple so a mismatch shows every value at once.
            Assert.Equal((hinge.SubType, hinge.LimitMax, hinge.LimitMin, hinge.Tag), (read.SubType, read.LimitMax, read.LimitMin, read.Tag));
            Assert.Equal("hingetop.dat", read.FileName);
        }

        [Fact]
        public void ConnectivityAsText_TheShippedStudGridReadsBackAsWritten()
        {
            // The stud grid is compared cell by cell.
            var (stud, read) = ShippedConnectivityReadBackAsText<Studio.Connectivity.Stud>("brick2x2.dat");

            // Its cells without studs have an occupied area of 0.
            Assert.Equal(stud.MatrixItems.Cast<Studio.Connectivity.MatrixItem>().Select(item => (item.Altitude, item.OccupiedArea)),
                read.MatrixItems.Cast<Studio.Connectivity.MatrixItem>().Select(item => (item.Altitude, item.OccupiedArea)));
        }

        [Fact]
        public void Connectivity_StackedPartsAreJoinedAndADraggedPlateSnapsOntoThem()
        {
            // Connectivity services must be bound before Open, since the physics database is
            // resolved right after.
            BindConnectivity();
            // Two bricks stacked 24 units apart, a lone plate 100 units away on X, and a hinge
            // base with its top 8 units above it, 100 units away on Z.
            var file = Open("stack.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat",
                "1 1 0 -24 0 1 0 0 0 1 0 0 0 1 brick2x2.dat",
                "1 2 100 0 0 1 0 0 0 1 0 0 0 1 plate2x2.dat",
                "1 14 0 0 100 1 0 0 0 1 0 0 0 1 hingebase.dat",
                "1 14 0 -8 100 1 0 0 0 1 0 0 0 1 hingetop.dat");
            // SubParts keeps the file order, so indices 0 to 4 follow the lines above.
            var parts = file.ActiveModel.Steps.SelectMany(s => s.SubParts).ToList();
            var database = _container.Resolve<Studio.Application.Services.Physics.IConnectivityDatabaseService>();
            database.Initialize();
            // The database loads each part's connectivity in the background, so frames are pumped
            // until every part has its data.
            EngineScene.RunFramesUntil(() => parts.All(part => database.IsPhysicsForModelLoaded(part.PartName)), 20);
            var manager = _container.Resolve<GlobalConnectivityManager>();
            // The manager must be initialized before the signal, or it would miss the signal and
            // build no connections.
            manager.Initialize();

            // The file-loaded signal is what makes the manager join the parts of the open model.
            _container.Resolve<SignalBus>().Fire<Studio.Application.Signals.FileState.FileFullyLoadedSignal>();

            // Only the stacked bricks are joined; the plate and hinge parts are not connected to
            // them.
            Assert.Equal(new[] { parts[0], parts[1] }, manager.getConnectedParts(parts[0]));
            // With no camera rig, the plate dropped near the top of the stack snaps to X and Z 0
            // and to Y -32, which is the upper brick's -24 less the plate's 8.
            Assert.True(manager.getTransformToSnapIn(out var snapped, null, false, new Vector3(3, -30, -2), Vector3.zero, parts[2], true));
            Assert.Equal(new Vector3(0, -32, 0), (Vector3)snapped.GetColumn(3));
            // A drag hangs the plate back along the mouse ray, 30 units off: the stud under the cursor takes it.
            var viewport = new GameObject("Viewport");
            var camera = new GameObject("ViewportCamera").AddComponent<Camera>();
            camera.transform.SetParent(viewport.transform, false);
            // The camera sits above and in front of the stack and looks at a point on it, so that
            // point's screen projection is where the mouse is placed.
            camera.transform.position = new Vector3(10, -124, 110);
            camera.transform.LookAt(new Vector3(10, -24, -10));
            var rig = viewport.AddComponent<ViewportCameraRig>();
            Input.FeedMousePosition(camera.WorldToScreenPoint(new Vector3(10, -24, -10)));
            // One frame lets the rig pick up the fed mouse position before the snap query uses it.
            EngineLoop.RunFrame(0.016f);
            // The candidate position is 30 units off on Z, yet it still lands on the same stud as
            // without the rig.
            Assert.True(manager.getTransformToSnapIn(out snapped, rig, false, new Vector3(3, -32, 30), Vector3.zero, parts[2], true));
            Assert.Equal(new Vector3(0, -32, 0), (Vector3)snapped.GetColumn(3));
            // The hinge top turns on the base's hinge, alone.
            var hinge = parts[4].CachedConnectivityList.OfType<Studio.Connectivity.Hinge>().Single();
            // Exactly one rotatable connection is found for the hinge.
            Assert.Single(manager.getDirectlyConnectedConnectivitiesWithRotatible(hinge));
            // Turning on that hinge moves only the hinge top; the base stays with nothing
            // attached.
            Assert.Equal(new[] { parts[4] }, manager.getConnectedPartsForRotation(hinge));
        }

        /// <summary>
        /// The palette's "=compatible(...)" search, with no coupled-items file in the data folder but one in a
        /// new parts update, lists the parts the update couples to the brick's hole.
        /// </summary>
        [Fact]
        public void CompatibleSearch_ListsThePartsANewPartsUpdateCouplesWithoutAFileInTheDataFolder()
        {
            // Folder "1" under the updates directory is where the program reads a new parts
            // update's data files.
            var update = Directory.CreateDirectory(Path.Combine(_work, "Updates", "1")).FullName;
            // One tab-separated coupling line that ties a hole to plate2x2.dat.
            File.WriteAllLines(Path.Combine(update, CoupledBrickService.CoupledBrickFileName), new[] { "hole_65\tplate2x2.dat" });
            var main = CompatibleSearchOfABrick2x2();

            // Distinct merges the same part listed under several categories.
            Assert.Equal(new[] { "plate2x2.dat" }, main.Buckets.SelectMany(category => category.CachedBucketItemList).Select(item => item.ModelFileName).Distinct());
        }

        /// <summary>
        /// The update's additional coupled items: the brick's own line still adds its parts when an earlier line
        /// named the brick among its parts.
        /// </summary>
        [Fact]
        public void CompatibleSearch_ListsTheAdditionalPartsOfABrickAnEarlierLineNamed()
        {
            var update = Directory.CreateDirectory(Path.Combine(_work, "Updates", "1")).FullName;
            File.WriteAllLines(Path.Combine(update, CoupledBrickService.CoupledBrickFileName), new[] { "hole_65\tplate2x2.dat" });
            // The second line is the brick's own line, read after the first line has already named
            // the brick as a part.
            File.WriteAllLines(Path.Combine(update, CoupledBrickService.AdditionalCoupledBrickFileName), new[] { "plate2x4.dat\tbrick2x2.dat", "brick2x2.dat\tbrick1x2.dat" });
            var main = CompatibleSearchOfABrick2x2();

            // Sorting makes the check independent of category and item order.
            Assert.Equal(new[] { "brick1x2.dat", "plate2x2.dat", "plate2x4.dat" }, main.Buckets.SelectMany(category => category.CachedBucketItemList).Select(item => item.ModelFileName).Distinct().OrderBy(name => name));
        }

        /// <summary>The main palette after a compatible search of a placed 2 x 2 brick, the coupling data read as the program reads it.</summary>
        private BrickPalette CompatibleSearchOfABrick2x2()
        {
            BindConnectivity();
            // A single placed brick, whose connectivity the compatible search reads.
            var brick = Open("brick.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat").ActiveModel.SubLDrawPartsList.Single();
            var database = _container.Resolve<Studio.Application.Services.Physics.IConnectivityDatabaseService>();
            database.Initialize();
            // The search needs the brick's connection points, so frames are pumped until they have
            // loaded.
            EngineScene.RunFramesUntil(() => database.IsPhysicsForModelLoaded(brick.PartName), 20);
            // The coupled-brick service is bound before the palettes, which resolve it.
            _container.BindInterfacesAndSelfTo<CoupledBrickService>().AsSingle();
            var main = InstallPalettes().MainPalette;

            // The search text names the brick by its item number, not by its file name.
            main.updateCachedSearchResult("=compatible(sbrick2x2)");
            return main;
        }

        [Fact]
        public void OutdatedPartNames_TheOldBrickNameIsReplacedByTheCurrentOne()
        {
            // An old part name next to a current one, so only one entry should be reported as
            // outdated.
            var file = Open("old.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick1x2old.dat", "1 1 0 -24 0 1 0 0 0 1 0 0 0 1 brick2x2.dat");
            // The service is built by hand with the part info service, which holds the old-to-new
            // name mapping.
            var service = new Script.Services.Mapping.OutdatedLDrawPartsUpdateService(_container.Resolve<IPartInfoService>());

            // ContainsOutdatedParts fills the map of old names that ReplaceOutdatedParts then
            // applies to the file.
            Assert.True(service.ContainsOutdatedParts(file, out var outdated));
            service.ReplaceOutdatedParts(file, outdated);

            // Exactly one outdated entry, whose value is the new file name.
            Assert.Equal("brick1x2.dat", Assert.Single(outdated).Value);
            // Replacement keeps the parts' order and leaves the current brick alone.
            Assert.Equal(new[] { "brick1x2.dat", "brick2x2.dat" }, file.ActiveModel.SubLDrawPartsList.Select(part => part.PartName));
        }

        [Fact]
        public void PartsUpdate_ADownloadedPartReachesTheLibrary()
        {
            // Disposing the listener at the end of the test stops the server loop.
            using var server = Serve(_work, true);
            var library = _container.Resolve<LDrawPathLibrary>();
            // The library is initialized before the step so that it sees the downloaded part
            // afterwards.
            library.Initialize();

            RunFramesUntilDone(_container.Resolve<CheckAndDownloadNewPartsUpdateStep>().ExecuteAsync(CancellationToken.None));

            // Backslashes are normalized so the check holds on every platform.
            Assert.EndsWith("parts/brick1x1.dat", library.GetPartPath("brick1x1.dat").Replace('\\', '/'));
            // The definition row shipped in the archive makes item 9010 known to the part info
            // service.
            Assert.NotNull(_container.Resolve<IPartInfoService>().GetMappingInfoFromStudioItemNo("9010"));
        }

        [Fact]
        public void PartsUpdate_AFailedDownloadFallsBackToTheShippedLibrary()
        {
            // With no archive, the history names update 2 but its download returns 404.
            using var server = Serve(_work, false);

            RunFramesUntilDone(_container.Resolve<CheckAndDownloadNewPartsUpdateStep>().ExecuteAsync(CancellationToken.None));

            // A failed download leaves no updates folder behind.
            Assert.False(Directory.Exists(Path.Combine(_work, "Updates")));
            // The history file is still written into the new parts folder.
            Assert.True(File.Exists(Path.Combine(_work, "NewParts", "history.txt")));
            // The shipped library still serves its parts after the failure.
            Assert.NotNull(_container.Resolve<LDrawPathLibrary>().GetPartPath("brick2x2.dat"));
        }

        /// <summary>
        /// The parts-update server on this machine: its history names update 2, whose archive
        /// holds one new brick (or is missing).
        /// </summary>
        private HttpListener Serve(string appDirectory, bool withArchive)
        {
            // The listener picks a free loopback port and returns the base URL it serves.
            var listener = Loopback.Listen(out var baseUrl);
            // Written into the folder that PartsUpdateService is given below as its app directory.
            File.WriteAllText(Path.Combine(appDirectory, "TestServer2.txt"), baseUrl + "/Studio2.0");
            // The ZipArchive is opened with leaveOpen true, so the stream can still be read after
            // the archive is disposed.
            var archive = new MemoryStream();
            // Disposing the archive writes its central directory; only after that do the stream's
            // bytes form a complete zip.
            using (var zip = new System.IO.Compression.ZipArchive(archive, System.IO.Compression.ZipArchiveMode.Create, true))
            {
                // Entries sit under "2/", the update number the history names.
                using (var writer = new StreamWriter(zip.CreateEntry("2/parts/brick1x1.dat").Open()))
                {
                    writer.Write("0 Brick 1 x 1\n0 Name: brick1x1.dat\n1 16 0 0 0 10 0 0 0 24 0 0 0 10 box.dat\n");
                }
                using (var writer = new StreamWriter(zip.CreateEntry("2/StudioPartDefinition2.txt").Open()))
                {
                    writer.Write("header\n9010\t9010\tsbrick1x1\tsbrick1x1\tbrick1x1.dat\t90010\tBrick 1 x 1\to\t1\t1\t1\n");
                }
            }
            // Responses are keyed by absolute URL path; a path missing from the map gets a 404
            // with an empty body.
            var answers = new Dictionary<string, byte[]>
            {
                { "/NewPartsRepository/history.txt", System.Text.Encoding.UTF8.GetBytes("2\tsilent\n") },
            };
            // Leaving the zip out of the map is what turns the archive request into a 404.
            if (withArchive)
            {
                answers["/NewPartsRepository/Updates/2.zip"] = archive.ToArray();
            }
            // The server runs on a background task and answers one request at a time until the
            // listener stops.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    var found = answers.TryGetValue(context.Request.Url.AbsolutePath, out var body);
                    context.Response.StatusCode = found ? 200 : 404;
                    await context.Response.OutputStream.WriteAsync(found ? body : Array.Empty<byte>());
                    context.Response.Close();
                }
            });
            // These are bound only here because the update step needs a real network client and
            // the server's base URL.
            _container.BindInterfacesTo<DefaultRequestClient>().AsSingle();
            _container.BindInterfacesTo<NetworkFileService>().AsSingle();
            _container.BindInterfacesTo<PartsUpdateService>().AsSingle().WithArguments(new StudioPath.AppDirectory(appDirectory));
            // The step is resolved by its concrete type in the tests.
            _container.Bind<CheckAndDownloadNewPartsUpdateStep>().AsSingle();
            return listener;
        }

        /// <summary>
        /// Counts the non-part primitives of a model and, through recursion, those of all its
        /// sub-parts; a model made of one part whose file holds six quads gives 0 + 6.
        /// </summary>
        private static int Faces(LDrawModel model)
        {
            var primitives = model.Steps.SelectMany(s => s.SubPrimitives).ToList();
            return primitives.Count(p => !(p is LDrawPart)) + primitives.OfType<LDrawPart>().Sum(part => Faces(part.Model));
        }

        private static void RunFramesUntilDone(UniTask step)
        {
            // The task only advances as frames run, so frames are pumped until it leaves Pending.
            EngineScene.RunFramesUntil(() => step.Status != UniTaskStatus.Pending, 20);
            // A faulted or canceled task fails here, with its status shown in the message.
            Assert.Equal(UniTaskStatus.Succeeded, step.Status);
        }

        /// <summary>
        /// A part's first shipped connection point of a kind, saved as text as Build Together sends
        /// a custom part's (CollaborationManager), and the one read back from that text as it reads it.
        /// </summary>
        private (T, T) ShippedConnectivityReadBackAsText<T>(string part) where T : Studio.Connectivity.Connectivity
        {
            // Binds the connectivity services and loads the part's data the way the physics
            // database does.
            BindConnectivity();
            var database = _container.Resolve<Studio.Application.Services.Physics.IConnectivityDatabaseService>();
            database.Initialize();
            EngineScene.RunFramesUntil(() => database.IsPhysicsForModelLoaded(part), 20);
            // Takes the first connection point of type T the shipped data gives the part.
            var written = database.GetPhysicsListForModel(part).OfType<T>().First();
            var text = new System.Text.StringBuilder();
            // The build-mode scene makes the writers' map first (BelleMex takes it), which then takes the file writers.
            _container.Resolve<Studio.Connectivity.PhysicsWriterMap>();
            _container.Resolve<Studio.Connectivity.ConnectivityFileWriter>().WriteToString(new Studio.Connectivity.ConnectivityFile { ConnectivityList = new List<Studio.Connectivity.IConnectivity> { written } }, text);
            // Lines are split and trimmed so carriage returns and padding do not reach the reader.
            var lines = text.ToString().Split('\n').Select(line => line.Trim()).ToArray();
            Assert.True(_container.Resolve<Studio.Connectivity.ConnectivityFileReader>().TryReadFile(new Studio.Connectivity.StringReaderData(1, lines), out var file));
            // The text must read back as exactly one connection point, of the same type that was
            // written.
            return (written, Assert.IsType<T>(Assert.Single(((Studio.Connectivity.ConnectivityFile)file).ConnectivityList)));
        }

        /// <summary>The connectivity services and the connection map, bound as the installers bind them.</summary>
        private void BindConnectivity()
        {
            // The common and connectivity installers run first because the services bound after
            // them depend on what they bind.
            Studio.Common.StudioCommonInstaller.Install(_container);
            Studio.Connectivity.ConnectivityInstaller.Install(_container);
            // Custom connectivity is kept under the work folder so nothing is written into Data.
            _container.Bind<StudioPath.CustomConnectivityDirectory>().FromInstance(new StudioPath.CustomConnectivityDirectory(Path.Combine(_work, "Connectivity")));
            _container.BindInterfacesTo<Studio.Application.Services.Physics.ConnectivityDatabaseService>().AsSingle();
            _container.BindInterfacesTo<Studio.Application.Services.Physics.ConnectivityCopier>().AsSingle();
            _container.BindInterfacesTo<BrickConnectivityService>().AsSingle();
            _container.BindInterfacesAndSelfTo<GlobalConnectivityManager>().AsSingle();
        }

        private LDrawFile Open(string name, params string[] lines)
        {
            var path = Path.Combine(_work, name);
            // The file is written to disk so the loader reads it as the program would.
            File.WriteAllLines(path, lines);
            var library = _container.Resolve<ModelLibrary>();
            LDrawFile loaded = null;
            // The assertion right after requires the callback to have run by the time DoWork
            // returns.
            _container.Resolve<IBrickModelFileLoader.Factory>().Create(new IBrickModelFileLoader.InitializationData
            {
                Path = path,
                Callback = file => loaded = file
            }).DoWork();
            Assert.NotNull(loaded);
            // The model library's loader thread reads the parts' files; the program polls it each frame.
            var parts = loaded.ActiveModel.Steps.SelectMany(s => s.SubPrimitives).OfType<LDrawPart>().ToList();
            var errors = new List<string>();
            // Only exceptions are collected, under a lock, since log messages may come from the
            // loader thread.
            UnityEngine.Application.LogCallback onLog = (message, trace, type) => { if (type == LogType.Exception) lock (errors) errors.Add(message + trace); };
            UnityEngine.Application.logMessageReceived += onLog;
            // The wait is capped at 20 seconds, so a part that never loads fails the assertion
            // instead of hanging the test.
            var deadline = DateTime.UtcNow.AddSeconds(20);
            // A part counts as loaded once its model exists, is not the null model and every one
            // of its sub-parts has a model.
            while (parts.Any(part => part.Model == null || part.Model.isNullModel || part.Model.SubLDrawPartsList.Any(sub => sub.Model == null)) && DateTime.UtcNow < deadline)
            {
                EngineLoop.RunFrame(0.016f);
                // The short sleep gives the loader thread time between frames.
                Thread.Sleep(20);
            }
            // The handler is removed before the assertion so a failure does not leave it attached.
            UnityEngine.Application.logMessageReceived -= onLog;
            // On failure the message lists the exceptions the load logged.
            Assert.True(parts.All(part => !part.Model.isNullModel), string.Join("\n", errors));
            // Making it the loaded file lets services that ask for the open file, such as the
            // parts-list writer and the validators, see this model.
            _container.Resolve<ILoadedFileServiceSetter>().SetLoadedFile(loaded);
            return loaded;
        }

        internal sealed class TestPovRayPaths : IPovRayApplicationPaths
        {
            /// <summary>
            /// Both folder properties share the one folder passed in.
            /// </summary>
            public TestPovRayPaths(string folder) => RootDirectory = TempRenderDataPath = folder;
            public string RootDirectory { get; }
            public string BinaryPath => null;
            public string IniFilePath => null;
            public string TempRenderDataPath { get; }
        }

        private static string FindDataFolder()
        {
            var folder = AppContext.BaseDirectory;
            // Walks up from the test binaries until it finds the folder that holds Studio.csproj.
            while (!File.Exists(Path.Combine(folder, "Studio.csproj")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            // Data sits beside the project file.
            return Path.Combine(folder, "Data");
        }
    }
}
