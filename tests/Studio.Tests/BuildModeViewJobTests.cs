using System;
using Studio.Application.Signals;
using Studio.Start;
using UnityEngine;
using Xunit;
using Zenject;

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
    }
}
