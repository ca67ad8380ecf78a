using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.Services.Mapping;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Services.DataManagement;
using Studio.Application.Signals.FileState;
using Studio.Start;
using Studio.Startup.Initialization.Steps;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    public partial class ShippedDataTests
    {
        /// <summary>
        /// A corrupt .io opened over a model (GameWorld shows its progress box on the load's signal)
        /// closes the box and tells the user; the model stays open and, the message answered, the keys
        /// go through again.
        /// </summary>
        [Fact]
        public void OpenOfACorruptProjectFile_ClosesTheProgressBoxAndTellsTheUser()
        {
            var file = Open("good.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat");
            Resources.AssetSource = (path, type) => SceneBuilder.PrefabAsset(path, type, null);
            EngineScene.BuildUIRoot();
            _container.Bind<RenderManager>().FromInstance(new RenderManager(_work, _work, null, null, new StudioPath.PhotorealisticRendererDirectory(_work),
                new StudioPath.PhotorealisticRendererBinary(_work), new StudioPath.CustomColorSettings(_work), new TestPovRayPaths(_work), null, null, null, null, null));
            BindEditing();
            _container.Resolve<SignalBus>().Subscribe<FileLoadingSignal>(() => ProgressBox.Instance(true, true));
            var corrupt = Path.Combine(_work, "corrupt.io");
            File.WriteAllText(corrupt, "not a zip");

            _container.Resolve<BelleMex>().OpenModelByPath(corrupt, addToRecentlyOpenedModels: false);
            EngineScene.RunFramesUntil(() => Object.FindObjectOfType<OkayWindow>() != null && ProgressBox.current == null);

            Assert.Same(file, _container.Resolve<ILoadedFileService>().LoadedFile);
            UICamera.Click(Object.FindObjectOfType<OkayWindow>().transform.Find("Panel/Okay").gameObject);
            EngineLoop.RunFrame(0.02f);
            Assert.Empty(UICamera.filterEventNotifyByTag);
        }

        /// <summary>The loader, with the service StudioInstaller binds beside it, opens the outdated brick under its current name.</summary>
        [Fact]
        public void OpenModel_GivesAnOutdatedPartItsCurrentName()
        {
            _container.BindInterfacesTo<OutdatedLDrawPartsUpdateService>().AsSingle();

            var file = Open("old.ldr", "1 1 0 0 0 1 0 0 0 1 0 0 0 1 brick1x2old.dat");

            var part = Assert.Single(file.ActiveModel.SubLDrawPartsList);
            Assert.Equal("brick1x2.dat", part.PartName);
            Assert.Equal("Brick 1 x 2", part.Model.Description);
        }

        /// <summary>A part file kept beside the model, in no library, is loaded from the model's folder.</summary>
        [Fact]
        public void OpenModel_LoadsAPartFileKeptBesideTheModel()
        {
            File.WriteAllLines(Path.Combine(_work, "mine.dat"), new[] { "0 My part", "0 Name: mine.dat", "3 16 0 0 0 20 0 0 0 0 20" });
            // As BelleMex sets it when it opens a file.
            _container.Resolve<LDrawPathLibrary>().CurrentOpenDirectoryPath = _work;

            var part = Assert.Single(Open("beside.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 mine.dat").ActiveModel.SubLDrawPartsList);

            Assert.Equal("My part", part.Model.Description);
        }

        /// <summary>Once an update is downloaded, the next start's check finds it in the local history and offers nothing.</summary>
        [Fact]
        public void PartsUpdate_ASecondCheckOffersNoUpdateAlreadyDownloaded()
        {
            using var server = Serve(_work, true);
            _container.Resolve<LDrawPathLibrary>().Initialize();
            RunFramesUntilDone(_container.Resolve<CheckAndDownloadNewPartsUpdateStep>().ExecuteAsync(CancellationToken.None));

            var check = _container.Resolve<IPartsUpdateService>().PrepareDownloadNewUpdatesAsync();

            EngineScene.RunFramesUntil(() => check.Status != UniTaskStatus.Pending);
            Assert.Empty(check.GetAwaiter().GetResult());
        }
    }
}
