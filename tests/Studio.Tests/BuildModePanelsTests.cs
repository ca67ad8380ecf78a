using System;
using System.Linq;
using Studio.Presentation.Camera;
using Studio.Presentation.UI.Presenters;
using Studio.Presentation.UI.Views;
using Studio.Start;
using Studio.Startup.ScriptableObjectInstallers;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>Build mode's view and panel jobs, on the objects the start builds, clicked as the mouse does.</summary>
    [Collection("Engine")]
    public class BuildModePanelsTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene(preferences: true);

        public BuildModePanelsTests()
        {
            EngineLoop.RunFrame(0.02f);
        }

        public void Dispose() => _scene.Dispose();

        /// <summary>
        /// A click on the middle of the unturned orientation cube hits the face its camera sees
        /// (its back) and selects the opposite view; the cube is the start's prefab, joined by the
        /// program's installer, and the click goes through NGUI's camera as the mouse's.
        /// </summary>
        [Fact]
        public void AClickOnTheMiddleOfTheOrientationCubeSelectsTheFrontView()
        {
            // NGUI's camera over the screen's pixels, as the start makes it for build mode.
            var root = new GameObject("UI Root");
            root.AddComponent<UIRoot>();
            root.AddComponent<UIPanel>();
            var camera = new GameObject("Camera_UI").AddComponent<Camera>();
            camera.transform.SetParent(root.transform, false);
            camera.orthographic = true;
            camera.orthographicSize = Screen.height / 2f;
            camera.nearClipPlane = -10f;
            camera.farClipPlane = 10f;
            camera.gameObject.AddComponent<UICamera>().eventReceiverMask = 1 << LayerMask.NameToLayer("UI");

            // The cube's view in a viewport's corner, 100 pixels a side.
            var view = new GameObject("CameraOrientationCube") { layer = LayerMask.NameToLayer("UI") };
            view.transform.SetParent(root.transform, false);
            var texture = view.AddComponent<UITexture>();
            texture.width = texture.height = 100;
            view.AddComponent<BoxCollider>();
            texture.autoResizeBoxCollider = true;
            texture.ResizeCollider();
            var viewComponent = view.AddComponent<CameraOrientationCubeViewComponent>();
            SceneBuilder.Set(viewComponent, "_textureComponent", texture);

            var container = new DiContainer();
            var installer = ScriptableObject.CreateInstance<OrientationCubeInstaller>();
            SceneBuilder.FillSerializedFields(installer, null);
            container.Inject(installer);
            installer.InstallBindings();
            var presenter = container.Resolve<ICameraOrientationCubePresenter.Factory>().Create(viewComponent);
            CameraOrientation? selected = null;
            presenter.OrientationSelected += orientation => selected = orientation;

            Input.FeedMousePosition(camera.WorldToScreenPoint(view.transform.position));
            EngineLoop.RunFrame(0.02f);
            Input.FeedMouseButtonDown(0);
            EngineLoop.RunFrame(0.02f);
            Input.FeedMouseButtonUp(0);
            EngineLoop.RunFrame(0.02f);

            Assert.Equal(CameraOrientation.Front, selected);
        }

        /// <summary>
        /// Two submodels whose parts stand apart differently are linked only after the link
        /// window (the start's prefab) is answered with Okay; both parts then name the kept model.
        /// </summary>
        [Fact]
        public void LinkingSubmodelsThatDifferAsksFirstAndOkayLinksThem()
        {
            try
            {
                var uiRoot = new GameObject("UI Root");
                uiRoot.AddComponent<UIRoot>();
                uiRoot.AddComponent<UIPanel>();
                BuildModePanels.Build(uiRoot);
                Resources.AssetSource = (path, type) => SceneBuilder.PrefabAsset(path, type, null);
                var container = _scene.Container;
                // StudioInstaller binds the copier the link copies the parts with.
                container.BindInterfacesTo<Services.LDraw.LDrawCopier>().AsSingle();
                var file = _scene.OpenModel("twins.mpd",
                    "0 FILE twins.ldr", "0 Name: twins.ldr",
                    "1 4 0 0 0 1 0 0 0 1 0 0 0 1 left.ldr", "1 2 120 0 0 1 0 0 0 1 0 0 0 1 right.ldr", "0 NOFILE",
                    "0 FILE left.ldr", "0 Name: left.ldr",
                    "1 16 0 0 0 1 0 0 0 1 0 0 0 1 block.ldr", "1 16 40 0 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 NOFILE",
                    "0 FILE right.ldr", "0 Name: right.ldr",
                    "1 16 0 0 0 1 0 0 0 1 0 0 0 1 block.ldr", "1 16 60 0 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 NOFILE",
                    "0 FILE block.ldr", "0 Name: block.ldr", "0 NOFILE");
                var parts = file.ActiveModel.SubLDrawPartsList;
                container.Resolve<SelectionManager>().addToSelection(parts.ToList());

                Assert.True(BelleMexWrapper.Instance.linkSelectingSubModels(true));
                EngineLoop.RunFrame(0.02f);
                Assert.Equal("right.ldr", parts[1].PartName);

                UICamera.Click(UnityEngine.Object.FindObjectOfType<LinkSubModelWindow>().transform.Find("Panel/Okay").gameObject);
                EngineLoop.RunFrame(0.02f);

                Assert.Equal("left.ldr", parts[1].PartName);
            }
            finally
            {
                UICamera.filterEventNotifyByTag.Clear();
            }
        }
    }
}
