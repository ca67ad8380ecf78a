/*
 * Every test gets its own temporary folder, its own in-process back end on a free local port, and
 * its own dependency container whose API clients point at that back end's address. Dispose tears
 * these down in reverse order. The tests sign in through the login service and then drive
 * sign-out, remembered sign-in, model upload and download, set listing and parts-update download.
 * Each async call is run to completion through WaitFor. The token service is initialised at the
 * end of the constructor and disposed first in Dispose, so it is live for the whole test body.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Services.Backend.Gallery;
using Studio.Application.Services.DataManagement;
using Studio.Application.Services.LEGOSetImport;
using Studio.Application.Services.LEGOSetImport.Categories;
using Studio.Application.Utility;
using Studio.BFF.API;
using Studio.BFF.API.Extension;
using Studio.Common.Client;
using Studio.Common.Client.Default;
using Studio.Common.Path;
using Studio.DataModel.BackendData;
using Studio.PreferencesFramework;
using Studio.Startup.StaticInstallers;
using UnityEngine;
using Xunit;
using Zenject;
using StudioPath = Studio.Application.Configuration.Path.StudioPath;
using static Studio.Tests.EngineScene;

namespace Studio.Tests
{
    /// <summary>
    /// The back-end jobs through the program's own services, bound as its installers bind them,
    /// against the back end's stand-in (stubs/Backend) started in-process over a fresh data folder.
    /// </summary>
    public sealed partial class BackendJobTests : IDisposable
    {
        /// <summary>
        /// A Guid in "N" format is 32 hex digits without hyphens, so no two instances share a
        /// folder. xUnit creates a new instance for every test, so each test also gets its own
        /// server and container.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "backend-jobs-" + Guid.NewGuid().ToString("N"));
        private readonly WebApplication _server;
        private readonly string _url;
        private readonly DiContainer _container = new DiContainer();

        public BackendJobTests()
        {
            // Port 0 lets the operating system pick a free port. Result blocks the constructor
            // until the server is started. The back end keeps its data in the backend subfolder of
            // _folder.
            _server = Backend.BackendServer.StartAsync("http://127.0.0.1:0", Path.Combine(_folder, "backend")).Result;
            // The address is read back from the server because only then does it carry the port
            // that was actually chosen.
            _url = _server.Urls.First();
            StudioSignalBusInstaller.Install(_container);
            var configuration = ScriptableObject.CreateInstance<StudioBFFAPIConfigurationWithToken>();
            // Every API client bound below reads this configuration, so their requests go to this
            // instance's server under that path.
            configuration.SetBasePath(_url + "/StudioBFFAPIConfigurationWithToken");
            _container.BindInterfacesTo<StudioBFFAPIConfigurationWithToken>().FromInstance(configuration).AsSingle();
            _container.BindInterfacesTo<FileSystemService>().AsSingle();
            _container.BindInterfacesTo<DefaultRequestClient>().AsSingle();
            _container.BindInterfacesTo<APIClient>().AsSingle();
            _container.BindInterfacesTo<AuthorizationAPI>().AsSingle();
            _container.BindInterfacesTo<GalleryModelAPI>().AsSingle();
            _container.BindInterfacesTo<StatusAPI>().AsSingle();
            _container.BindInterfacesTo<ContentAPI>().AsSingle();
            _container.BindInterfacesTo<PriceGuideAPI>().AsSingle();
            _container.BindInterfacesTo<ItemInfoAPI>().AsSingle();
            _container.BindInterfacesTo<ThirdPartyServicesStatusAPI>().AsSingle();
            _container.BindInterfacesTo<WantedListAPI>().AsSingle();
            _container.BindInterfacesTo<WantedListUploadService>().AsSingle();
            _container.BindInterfacesTo<PlayerPrefsPreferenceReaderWriter>().AsSingle();
            _container.BindInterfacesTo<JsonPreferenceSerializer>().AsSingle();
            _container.BindInterfacesTo<EncryptedPreferenceStorage>().AsSingle();
            // The endpoint map file is kept inside the test folder; PathSetting wraps the string
            // because the service takes a path setting object.
            _container.BindInterfacesAndSelfTo<ExternalEndPointsMapService>().AsSingle().WithArguments(PathSetting(Path.Combine(_folder, "endpoints.json")));
            _container.BindInterfacesAndSelfTo<BffAccessTokenService>().AsSingle();
            _container.BindInterfacesTo<BffLoginService>().AsSingle();
            _container.BindInterfacesTo<GalleryModelService>().AsSingle();
            _container.BindInterfacesTo<GalleryModelUploaderService>().AsSingle();
            _container.BindInterfacesTo<LEGOSetsAPI>().AsSingle();
            _container.BindInterfacesTo<LEGOSetSuggestionServiceSettings>().FromInstance(ScriptableObject.CreateInstance<LEGOSetSuggestionServiceSettings>()).AsSingle();
            _container.BindInterfacesTo<LEGOSetListService>().AsSingle();
            _container.BindFactory<DefaultLEGOSetCategory.InitializationData, DefaultLEGOSetCategory, DefaultLEGOSetCategory.Factory>().AsSingle();
            _container.BindFactory<DefaultLEGOSetCategory.InitializationData, MyCollectionLEGOSetCategory, MyCollectionLEGOSetCategory.Factory>().AsSingle();
            _container.BindFactory<DefaultLEGOSetCategory.InitializationData, WantedListLEGOSetCategory, WantedListLEGOSetCategory.Factory>().AsSingle();
            _container.BindFactory<DefaultLEGOSetCategory.InitializationData, PopularLEGOSetCategory, PopularLEGOSetCategory.Factory>().AsSingle();
            // It is resolved and initialised only after every binding is in place; Dispose
            // disposes the same singleton.
            _container.Resolve<BffAccessTokenService>().Initialize();
        }

        public void Dispose()
        {
            // The token service goes first and the server stops next. The folder, including the
            // server's backend subfolder, is deleted recursively last, after the server has
            // stopped.
            _container.Resolve<BffAccessTokenService>().Dispose();
            _server.StopAsync().Wait();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void SignInThroughTheBrowserGivesTheStandInUserAndSignOutGoesBackToAGuest()
        {
            var tokens = _container.Resolve<IBffAccessTokenService>();

            // The login service is handed Unity's OpenURL to open the sign-in page, a 20-second
            // limit and no cancellation.
            var result = WaitFor(() => _container.Resolve<IBffLoginService>().LoginAsync(UnityEngine.Application.OpenURL, TimeSpan.FromSeconds(20), CancellationToken.None));

            Assert.Equal(LoginStatus.Success, result.Status);
            Assert.Equal("builder", tokens.LoggedInUser.Username);
            // Logout yields no value, so the lambda returns 0 only to give WaitFor a result.
            WaitFor(async () =>
            {
                await tokens.Logout();
                return 0;
            });
            Assert.False(tokens.IsLoggedIn);
        }

        /// <summary>A user who chose to stay signed in signs out; the next user, who did not, is not remembered.</summary>
        [Fact]
        public void AfterSignOutTheNextSignInIsNotSavedUnlessChosen()
        {
            var tokens = _container.Resolve<IBffAccessTokenService>();
            var login = _container.Resolve<IBffLoginService>();
            WaitFor(() => login.LoginAsync(UnityEngine.Application.OpenURL, TimeSpan.FromSeconds(20), CancellationToken.None));
            // The first sign-in is marked as saved, so the second sign-in has a saved state it
            // could carry over.
            tokens.SaveLoginToken();
            WaitFor(async () =>
            {
                await tokens.Logout();
                return 0;
            });

            var result = WaitFor(() => login.LoginAsync(UnityEngine.Application.OpenURL, TimeSpan.FromSeconds(20), CancellationToken.None));
            // Both values are read after the second sign-in and before the final sign-out, so they
            // show what that sign-in left. The token is read straight from encrypted preferences
            // under the service's own key.
            var (saved, storedToken) = (tokens.IsLoginSaved, _container.Resolve<IEncryptedPreferenceStorage>().Get<string>(BffAccessTokenService.SavedTokenKey));
            WaitFor(async () =>
            {
                await tokens.Logout();
                return 0;
            });

            Assert.Equal(LoginStatus.Success, result.Status);
            Assert.False(saved);
            // IsNullOrEmpty accepts either no stored value or an empty one.
            Assert.True(string.IsNullOrEmpty(storedToken));
        }

        /// <summary>
        /// A model the program's own writer put in a project archive is uploaded, listed
        /// in My Studio, downloaded where the details tab caches it and opened with its parts.
        /// </summary>
        [Fact]
        public void UploadedModelIsListedInMyModelsAndOpensWhenDownloaded()
        {
            WaitFor(() => _container.Resolve<IBffLoginService>().LoginAsync(UnityEngine.Application.OpenURL, TimeSpan.FromSeconds(20), CancellationToken.None));
            var gallery = _container.Resolve<IGalleryModelService>();
            var source = Path.Combine(_folder, "tower.ldr");
            // These are LDraw type-1 lines: colour, position, a 3×3 matrix, then the part file.
            // 3001.dat is in colour 4 at the origin, and 3003.dat is in colour 15 at y −24, which
            // in LDraw is 24 units up.
            File.WriteAllLines(source, new[] { "0 Tower", "0 Name: tower.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat", "1 15 0 -24 0 1 0 0 0 1 0 0 0 1 3003.dat" });
            // A separate container holds only the writer's installer. The colour library and
            // embedding service are bound to null there so the writer's dependencies resolve.
            var writer = new DiContainer();
            LDrawWriterInstaller.Install(writer);
            writer.Bind<IColorLibrary>().FromInstance(null);
            writer.Bind<Services.LDraw.ILDrawEmbeddingService>().FromInstance(null);
            var archive = new MemoryStream();
            // leaveOpen is true, so the MemoryStream stays usable after the ZipArchive is disposed
            // at the end of the using block, which finishes the archive.
            using (var zip = new System.IO.Compression.ZipArchive(archive, System.IO.Compression.ZipArchiveMode.Create, true))
            using (var entry = new StreamWriter(zip.CreateEntry("model.ldr").Open()))
            {
                // The source file is loaded into a model and written as the archive's only entry,
                // model.ldr.
                writer.Resolve<Services.LDraw.Writer.ILDrawMpdFileWriter>().Write(ModelFileLoadingTests.Load(source), entry);
            }
            // Writing left the position at the end, so the stream is rewound before the uploader
            // reads it.
            archive.Position = 0;

            var upload = WaitFor(() => _container.Resolve<IGalleryModelUploaderService>().UploadModelAsync(archive, "Tower", CancellationToken.None));
            var mine = WaitFor(() => gallery.GetMyModelsAsync(1, 10));
            // The cache path is cache/model/<id>/<id>.io under the test folder; for example, an id
            // of 7 gives cache/model/7/7.io.
            var downloaded = Path.Combine(_folder, "cache", "model", upload.Id.ToString(), $"{upload.Id}.io");
            WaitFor(async () =>
            {
                await gallery.DownloadModelAsync(upload.Id, downloaded);
                return 0;
            });

            // Assert.Single fails unless exactly one model is listed, and it returns that model.
            var model = Assert.Single(mine.Items);
            Assert.Equal((upload.Id, "Tower"), (model.ModelId, model.ModelName));
            var opened = ModelFileLoadingTests.Load(downloaded).ActiveModel;
            // Parts are compared in file order with the colours written into tower.ldr, which
            // shows the content survived the upload and download.
            Assert.Equal(new[] { ("3001.dat", 4), ("3003.dat", 15) }, opened.SubLDrawPartsList.Select(part => (part.PartName, part.ColorCode)));
        }

        [Fact]
        public void SetThemesAndTheSignedInUsersCollectionAreListed()
        {
            WaitFor(() => _container.Resolve<IBffLoginService>().LoginAsync(UnityEngine.Application.OpenURL, TimeSpan.FromSeconds(20), CancellationToken.None));
            var sets = _container.Resolve<ILEGOSetListService>();
            WaitFor(async () =>
            {
                // Theme categories and the collection category are read only after initialisation
                // has finished.
                await sets.WaitUntilInitializedAsync();
                return 0;
            });

            var collection = WaitFor(() => sets.MyCollectionCategory.GetSetsAsync(1, 10, new LEGOSetQueryParameters()));

            Assert.Equal(new[] { "Town", "Vehicles" }, sets.ThemeCategories.Select(theme => theme.Name));
            Assert.Equal(new[] { "1001-1" }, collection.Results.Select(set => set.SetNumber));
        }

        [Fact]
        public void NewPartsUpdatesOfTheDownloadServerAreListedAndUnpacked()
        {
            var appDirectory = Directory.CreateDirectory(Path.Combine(_folder, "app")).FullName;
            // The file, named by the service's constant, sits in the app directory and holds the
            // update server address: this server's URL plus "/Studio2.0".
            File.WriteAllText(Path.Combine(appDirectory, PartsUpdateService.TestServerFileName), _url + "/Studio2.0");
            var fileSystem = _container.Resolve<IFileSystemService>();
            var updatesDirectory = Path.Combine(_folder, "updates");
            // The service is built by hand. The same app directory goes to it and to
            // NetworkFileService, and the updates directory is given both through the path list
            // and directly.
            var service = new PartsUpdateService(new StudioPath.LDrawHomeDirectory(Path.Combine(_folder, "ldraw")), new StudioPath.AppDirectory(appDirectory),
                new Studio.Application.Configuration.Path.NewPartsUpdatePathList(new StudioPath.NewPartsUpdatesDirectory(updatesDirectory)), fileSystem,
                new StudioPath.NewPartsDirectory(Path.Combine(_folder, "newparts")), new StudioPath.NewPartsUpdatesDirectory(updatesDirectory),
                new NetworkFileService(new StudioPath.AppDirectory(appDirectory), _container.Resolve<IRequestClient>(), fileSystem));

            // Prepare returns the list of available updates, and Download takes that same list and
            // reports success as a bool.
            var updates = WaitFor(() => service.PrepareDownloadNewUpdatesAsync());
            Assert.True(WaitFor(() => service.DownloadNewUpdatesAsync(updates)));

            Assert.Equal(new[] { 2, 3 }, updates.Select(u => u.VersionNo));
            // Each update is unpacked under its version number; version 2, for example, gives
            // updates/2/parts/s-panel1x2.dat.
            Assert.True(File.Exists(Path.Combine(updatesDirectory, "2", "parts", "s-panel1x2.dat")));
            Assert.True(File.Exists(Path.Combine(updatesDirectory, "3", "parts", "s-tile1x1.dat")));
        }

        /// <summary>
        /// Creates an AbsolutePath ScriptableObject at runtime and sets its FullPath to the given
        /// path, so a plain string can be passed where a path setting is expected.
        /// </summary>
        private static DynamicPathBase PathSetting(string path)
        {
            var setting = ScriptableObject.CreateInstance<AbsolutePath>();
            setting.FullPath = path;
            return setting;
        }
    }
}
