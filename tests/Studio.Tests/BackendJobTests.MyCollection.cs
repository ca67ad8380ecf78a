/*
 * Builds, in the shared container, the path, colour, part-info, inventory and palette services the
 * My Collection palette sync depends on. It then signs in against the in-process back end and runs
 * one sync. The colour library is initialised right after its bindings, and sign-in finishes
 * before the sync starts. The test checks that the sync event fired exactly once and compares the
 * palette's items, as part file, colour code and quantity, with the expected list.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Script.Bucket;
using Script.Services;
using Studio.Application.Configuration;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.BFF.API;
using Xunit;
using static Studio.Tests.EngineScene;

namespace Studio.Tests
{
    public sealed partial class BackendJobTests
    {
        /// <summary>
        /// The sync the My Collection palette's label starts (the service's UpdatePaletteAsync)
        /// fetches the signed-in user's parts from the back end and fills the palette with them in
        /// their colours and quantities, telling the label of the new sync.
        /// </summary>
        [Fact]
        public void MyCollectionSync_FillsThePaletteWithTheSignedInUsersParts()
        {
            // StudioInstaller and StudioForAllMonoInstaller bind these.
            var data = Path.Combine(AppContext.BaseDirectory, "Data");
            // CreateDirectory makes the cache folder on disk at once and returns its info, so the
            // bound path is the folder's full path; the other folders under _folder are only named
            // here.
            _container.Bind<StudioPath.CachedApplicationDataDirectory>().FromInstance(new StudioPath.CachedApplicationDataDirectory(Directory.CreateDirectory(Path.Combine(_folder, "cache")).FullName));
            // The app directory, the LDraw home and the app data folder all point under a Data
            // folder in the test assembly's base directory, so part and colour files are read from
            // there.
            _container.Bind<StudioPath.AppDirectory>().FromInstance(new StudioPath.AppDirectory(data));
            _container.Bind<StudioPath.CurrentDirectory>().FromInstance(new StudioPath.CurrentDirectory(_folder));
            _container.Bind<StudioPath.CustomPartsDirectory>().FromInstance(new StudioPath.CustomPartsDirectory(Path.Combine(_folder, "CustomParts")));
            _container.Bind<IPovRayApplicationPaths>().FromInstance(new ShippedDataTests.TestPovRayPaths(_folder));
            _container.BindInterfacesTo<Studio.Application.Services.Info.SystemInfoService>().AsSingle();
            _container.BindInterfacesAndSelfTo<StudioPathInfoManager>().AsSingle();
            _container.Bind<StudioPath.LDrawHomeDirectory>().FromInstance(new StudioPath.LDrawHomeDirectory(Path.Combine(data, "ldraw")));
            _container.BindInterfacesTo<CustomPartPathService>().AsSingle();
            _container.Bind<IFeatureFlags>().FromInstance(new FeatureFlags());
            _container.Bind<Preferences>().FromInstance(new Preferences(null, null, null, null, null));
            _container.Bind<StudioPath.AppDataDirectory>().FromInstance(new StudioPath.AppDataDirectory(Path.Combine(data, "data")));
            _container.Bind<StudioPath.NewPartsUpdatesDirectory>().FromInstance(new StudioPath.NewPartsUpdatesDirectory(Path.Combine(_folder, "updates")));
            _container.Bind<StudioPath.CustomColorDirectory>().FromInstance(new StudioPath.CustomColorDirectory(Path.Combine(_folder, "colors")));
            _container.BindInterfacesTo<NewPartsUpdatePathList>().AsSingle();
            _container.BindInterfacesTo<StudioColorLibrary>().AsSingle();
            _container.BindInterfacesTo<PartInfoService>().AsSingle();
            ((StudioColorLibrary)_container.Resolve<IColorLibrary>()).Initialize();
            _container.BindInterfacesTo<MyInventoryAPI>().AsSingle();
            _container.BindFactory<Bucket, Bucket_Factory>().AsTransient();
            _container.BindFactory<Bucket, BrickPaletteInitializationData, BrickPalette, BrickPalette_Factory>().AsTransient();
            _container.BindInterfacesAndSelfTo<PaletteDataBase>().AsSingle().WithArguments(Path.Combine(_folder, "contests"), Path.Combine(_folder, "My Collection Parts"));
            _container.BindInterfacesTo<MyCollectionPartsPaletteService>().AsSingle().WithArguments("");
            MenuHandlerTests.BindNothingForTheOtherServicesOf(_container, typeof(Bucket), typeof(BrickPalette), typeof(PaletteDataBase), typeof(MyCollectionPartsPaletteService));
            // Sign-in comes first because the sync fetches the signed-in user's parts; its result
            // is not checked here, since the sign-in tests cover it.
            WaitFor(() => _container.Resolve<IBffLoginService>().LoginAsync(UnityEngine.Application.OpenURL, TimeSpan.FromSeconds(20), CancellationToken.None));
            var sync = _container.Resolve<IMyCollectionPartsPaletteService>();
            var synced = 0;
            // The handler is attached before UpdatePaletteAsync runs, so the one raise the sync
            // makes is counted.
            sync.MyCollectionPartsPaletteSynced += () => synced++;

            Assert.True(WaitFor(() => sync.UpdatePaletteAsync()));

            Assert.Equal(1, synced);
            var palette = _container.Resolve<PaletteDataBase>().MyCollection;
            // Each tuple is part file, colour code and quantity. brick2x2.dat appears twice, with
            // colour 1 and quantity 2 and with colour 4 and quantity 6, so the palette holds one
            // item per part-and-colour pair. The expected array is already in ascending order, and
            // OrderBy sorts the actual items the same way, so the check does not depend on palette
            // order.
            Assert.Equal(new[] { ("brick1x2.dat", 1, 4), ("brick2x2.dat", 1, 2), ("brick2x2.dat", 4, 6), ("plate2x2.dat", 0, 4), ("plate2x4.dat", 15, 2) },
                palette.AllBucketItemList.Select(item => (item.ModelFileName, item.ColorCode, item.qty)).OrderBy(item => item));
        }
    }
}
