using System;
using System.IO;
using Cysharp.Threading.Tasks;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Signals;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Studio.Start;
using UnityEngine;
using Xunit;
using Zenject;
using StudioPath = Studio.Application.Configuration.Path.StudioPath;

namespace Studio.Tests
{
    /// <summary>Build mode's viewport, panel and stability jobs, through the menu handler as the program joins it.</summary>
    [Collection("Engine")]
    public class BuildModeViewJobTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene(preferences: true);
        private readonly Preferences _preferences = new Preferences(null, null, null, null, null);

        public BuildModeViewJobTests()
        {
            // PreferencesScriptableObjectInstaller and StudioInstaller bind these.
            _scene.Container.Bind<Preferences>().FromInstance(_preferences);
            _scene.Container.Bind<ViewportsLayoutInfo>().FromMethod(c => _preferences.ViewportsLayoutInfo);
            _scene.Container.Bind<LayoutInfo>().FromMethod(c => _preferences.LayoutInfo);
            _scene.Container.BindInterfacesAndSelfTo<ViewportsManager>().AsSingle().NonLazy();
        }

        public void Dispose() => _scene.Dispose();

        /// <summary>
        /// The menu's Add Viewport splits the single viewport in two and fires the layout
        /// signal the viewports panel rebuilds on; deleting the added one leaves one again.
        /// </summary>
        [Fact]
        public void AddViewportMakesTwoViewportsAndDeletingOneLeavesOne()
        {
            _scene.OpenModel("block.ldr", "0 Name: block.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block2.ldr");
            var layout = _preferences.ViewportsLayoutInfo;
            var changes = 0;
            _scene.Container.Resolve<SignalBus>().Subscribe<ViewportLayoutChangedSignal>(() => changes++);
            Assert.Equal(1, layout.NumOfViewport);

            MenuHandler.Current.handleMenuSelection("Viewport\nAdd Viewport");
            Assert.Equal(2, layout.NumOfViewport);
            Assert.Equal(new[] { ViewportsLayoutInfo.ViewportLayoutT.Left, ViewportsLayoutInfo.ViewportLayoutT.Right }, layout.Positions);

            // Delete Viewport removes the current one, here the added right half.
            _scene.Container.Resolve<ViewportsManager>().RemoveViewport(1);
            Assert.Equal(1, layout.NumOfViewport);
            Assert.Equal(ViewportsLayoutInfo.ViewportLayoutT.Single, layout.Positions[0]);
            Assert.Equal(2, changes);
        }

        /// <summary>
        /// Deleting the left of two viewports (turned to the top view) leaves the added right
        /// one with its own free camera, not the removed one's orientation.
        /// </summary>
        [Fact]
        public void DeletingTheFirstViewportKeepsTheOtherOnesOrientation()
        {
            _scene.OpenModel("block.ldr", "0 Name: block.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block2.ldr");
            var layout = _preferences.ViewportsLayoutInfo;
            MenuHandler.Current.HandleSetCameraOrientation("Top");
            MenuHandler.Current.handleMenuSelection("Viewport\nAdd Viewport");

            _scene.Container.Resolve<ViewportsManager>().RemoveViewport(0);

            Assert.Equal(ViewportsLayoutInfo.ViewportLayoutT.Single, layout.Positions[0]);
            Assert.Equal(Studio.Presentation.Camera.CameraOrientation.Free, layout.CameraOrientations[0]);
        }

        /// <summary>
        /// View > Hide Side Panel hides the side panel's contents (the start's right panel) and
        /// Show Side Panel brings them back.
        /// </summary>
        [Fact]
        public void HideSidePanelHidesTheRightPanelAndShowSidePanelShowsIt()
        {
            // The side panel as the start makes it, around the panels it holds and the building
            // palette whose size it follows (their own services are not needed here).
            var uiRoot = new GameObject("UI Root");
            uiRoot.AddComponent<UIRoot>();
            uiRoot.AddComponent<UIPanel>();
            GameObject Child(GameObject parent, string name)
            {
                var child = new GameObject(name);
                child.transform.SetParent(parent.transform, false);
                return child;
            }
            var palette = Child(uiRoot, "ColorPalette(CP)");
            palette.AddComponent<UIWidget>();
            palette.AddComponent<ColorPalette>();
            var steps = Child(uiRoot, "StepList");
            Child(steps, "Container");
            steps.AddComponent<StepList>();
            new GameObject("BuildingPalettePanel").AddComponent<BuildingPalettePanel>();
            var submodels = Child(uiRoot, "Submodels");
            submodels.SetActive(false);
            var buttons = submodels.AddComponent<BrickInfo_MultipleSubmodelsSelection>();
            buttons.btnCreateIntoSubmodel = buttons.btnReleaseSubmodels = buttons.btnLinkSubmodels = buttons.btnMirroredCopy = Child(submodels, "Button").AddComponent<UIButton>();
            BuildModePanels.SidePanels(uiRoot);
            _scene.OpenModel("block.ldr", "0 Name: block.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block2.ldr");
            EngineLoop.RunFrame(0.02f);
            var flow = RightPanelWidget.Current.transform.Find("FlowLayout").gameObject;
            Assert.True(flow.activeSelf);

            MenuHandler.Current.handleMenuSelection("View\nHide Side Panel");
            Assert.False(flow.activeSelf);
            MenuHandler.Current.handleMenuSelection("View\nShow Side Panel");
            Assert.True(flow.activeSelf);
        }

        /// <summary>
        /// One selected catalog assembly shows its price at the default currency's rate, as the
        /// panel of several parts does: the back end's 0.18 at the euro's 0.9 is 0.162 EUR.
        /// </summary>
        [Fact]
        public void OneSelectedCatalogAssemblysPriceIsShownAtTheDefaultCurrencysRate()
        {
            var file = _scene.OpenModel("hinge.mpd", "0 FILE hinge.ldr", "0 Name: hinge.ldr", "1 0 0 0 0 1 0 0 0 1 0 0 0 1 hingeassy.dat",
                "0 NOFILE", "0 FILE hingeassy.dat", "0 Hinge 1 x 2 Assembly", "0 Name: hingeassy.dat", "0 BL_Item_No shingeassy", "0 NOFILE");
            var priceGuide = ScriptableObject.CreateInstance<PriceGuidePreferences>();
            SceneBuilder.FillSerializedFields(priceGuide, new DataFolders(_scene.Folder, "http://127.0.0.1:1"));
            priceGuide.Initialize();
            new CurrencyInfoService(new FileSystemService(), priceGuide, new StudioPath.AppDataDirectory(Path.Combine(DataFolders.AppFolder, "data")));
            ICurrencyInfoService.Instance.DefaultCurrency = ICurrencyInfoService.Instance.GetCurrencyInfoByName("Euro");
            var colors = new StudioColorLibrary(new StudioPath.CustomColorDirectory(Path.Combine(_scene.Folder, "colors")), new StudioPath.AppDirectory(DataFolders.AppFolder),
                new StudioPath.CachedApplicationDataDirectory(_scene.Folder), new FileSystemService());
            colors.Initialize();
            // The start's view, its labels and buttons its own children.
            var viewObject = new GameObject("BrickInfo_AssemblySelectionView");
            viewObject.SetActive(false);
            var view = viewObject.AddComponent<BrickInfo_AssemblySelectionView>();
            SceneBuilder.FillSerializedFields(view, null);
            view.Init(colors, null);
            var instance = typeof(IBrickMetaInfoService).GetProperty(nameof(IBrickMetaInfoService.Instance));
            instance.SetValue(null, new Priced());
            try
            {
                SelectionManager.Instance.addToSelection(file.ActiveModel.SubLDrawPartsList[0]);
                view.changeInfo();
            }
            finally
            {
                instance.SetValue(null, null);
                priceGuide.Dispose();
            }

            Assert.Contains("Price: 0.162 EUR", view.labelBrickInfo.text);
        }

        /// <summary>Part meta data as the back end gives it in the default currency: shingeassy in black (marketplace colour 1).</summary>
        private sealed class Priced : IBrickMetaInfoService
        {
            public bool IsLoadingAllMetaInfo => false;
            public BasicProgressData LoadAllMetaInfoProgressData => null;
            public UniTask LoadAllMetaInfoAsync() => UniTask.CompletedTask;
            public bool AllMetaInfoAreLoaded(out int loadedCount, out int totalCount) => (loadedCount = totalCount = 0) == 0;
            public bool IsBrickMetaInfoLoaded(string blItemNo) => true;
            public BrickMetaInfo GetMetaInfo(string blItemNo) => null;
            public double GetWeight(string blItemNo) => 0;
            public BrickColorInfo GetColorInfo(string blItemNo, int colorId) => null;
            public BrickPriceInfo GetBLBrickPriceInfo(string blItemNo, int colorId) =>
                blItemNo == "shingeassy" && colorId == 1 ? new BrickPriceInfo("EUR", 0.15, 0.18, 0.1, 0.12) : null;
        }
    }
}
