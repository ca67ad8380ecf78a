using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>Export jobs from the build-mode menu, through MenuHandler, on the dialogs as the start builds them.</summary>
    [Collection("Engine")]
    public class ExportJobTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene("BuildMode", EngineScene.BuildUIRoot, prefabs: true, preferences: true);

        public void Dispose() => _scene.Dispose();

        [Fact]
        public void ExportAsCollada_OpensTheDialogWhoseExportButtonAsksForTheFileToExportTo()
        {
            // The overlay's shadow panel the file dialog shades the screen with, as the scene's installer binds it.
            var shadows = ScriptableObject.CreateInstance<OverlayShadowPanelRoot_ScriptableObjectInstaller>();
            Studio.Start.SceneBuilder.FillSerializedFields(shadows, null);
            _scene.Container.Inject(shadows);
            shadows.InstallBindings();
            _scene.OpenModel("block.ldr", "0 Name: block.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block2.ldr");
            _scene.Container.InstantiateComponentOnNewGameObject<FileBrowserHelper>("FileBrowserHelper");

            MenuHandler.Current.handleMenuSelection("Export As Collada");
            EngineLoop.RunFrame(0.02f);

            var dialog = Studio.Start.SceneBuilder.FindByPath("UI Root/PanelForOverlayDepth1/Collada_ExportDialog(Clone)").GetComponent<ColladaExportDialog>();
            Assert.Same(dialog.exportButton, dialog.transform.Find("exportButton").GetComponent<SBButton>());
            var asked = false;
            void Asked() => asked = true;
            FileBrowserHelper.FileBrowserOpened += Asked;
            try
            {
                EventDelegate.Execute(dialog.exportButton.onClick);
            }
            finally
            {
                FileBrowserHelper.FileBrowserOpened -= Asked;
            }

            Assert.True(asked);
            EngineScene.RunFramesUntil(() => !dialog);
        }

        /// <summary>A Collada export that fails on an output path no file can be written to closes its progress box.</summary>
        [Fact]
        public void AColladaExportThatFailsOnItsOutputPathClosesItsProgressBox()
        {
            var file = _scene.OpenModel("block.ldr", "0 Name: block.ldr");
            // The export service and its job factory, as the scene's installer binds them (the build-mode services above left them empty).
            _scene.Container.Unbind<Script.Services.ColladaExport.IColladaExportService>();
            _scene.Container.Unbind<Script.UI_Script.Exporter.IColladaExportJobFactory>();
            var installer = ScriptableObject.CreateInstance<Studio.Startup.ScriptableObjectInstallers.ColladaExporterPathsScriptableObjectInstaller>();
            Studio.Start.SceneBuilder.FillSerializedFields(installer, new Studio.Start.DataFolders(_scene.Folder, "http://127.0.0.1:9"));
            _scene.Container.Inject(installer);
            installer.InstallBindings();
            _scene.Container.Rebind<Script.Services.WantedLists.IPartOutService>().To<Script.Services.WantedLists.PartOutService>().AsSingle();
            MenuHandlerTests.BindNothingForTheOtherServicesOf(_scene.Container, typeof(Script.UI_Script.Exporter.ColladaExportJobFactory));
            var service = _scene.Container.Resolve<Script.Services.ColladaExport.IColladaExportService>();

            // A file of the model's name stands where the output's folder should be.
            var export = service.ExportColladaAsync(System.IO.Path.Combine(_scene.Folder, "block.ldr", "block.dae"), file, new CameraInformation());
            EngineScene.RunFramesUntil(() => export.Status != UniTaskStatus.Pending);
            Assert.Throws<System.IO.DirectoryNotFoundException>(() => export.GetAwaiter().GetResult());

            // The box closes, as after an export that succeeds.
            EngineScene.RunFramesUntil(() => !ProgressBox.current);
        }

        /// <summary>The model's thumbnail, which each save of an .io and each upload renders to a PNG, leaves no texture behind.</summary>
        [Fact]
        public void TheThumbnailASaveRendersLeavesNoTextureBehind()
        {
            var file = _scene.OpenModel("block.ldr", "0 Name: block.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block2.ldr");
            // The world the thumbnail is drawn in, as the start builds it (the view it draws needs no part materials or meshes).
            MenuHandlerTests.BindNothingForTheOtherServicesOf(_scene.Container, typeof(RenderTextureWorld));
            var world = new GameObject("RenderTextureWorld");
            world.SetActive(false);
            var camera = new GameObject("Camera").AddComponent<Camera>();
            camera.transform.SetParent(world.transform, false);
            Studio.Start.SceneBuilder.Set(world.AddComponent<RenderTextureWorld>(), "_camera", camera);
            _scene.Container.InjectGameObject(world);
            world.SetActive(true);
            EngineLoop.RunFrame(0.02f);
            var textures = Resources.FindObjectsOfTypeAll<Texture2D>().Length;

            // As a save does it: the view of the viewport's camera drawn into a render texture of the screen's size, encoded to PNG.
            var viewportCamera = new GameObject("RaycastCamera").AddComponent<Camera>();
            var renderTexture = RenderTextureGenerator.generateRenderTexture(Screen.width, Screen.height, 8, 24, FilterMode.Trilinear);
            var png = RenderTextureWorld.Current.RenderToTextureAndEncodeToPng(file.ActiveModel, renderTexture, false, new Studio.DataModel.Camera.CameraControlInfo(), viewportCamera);
            renderTexture.Release();
            EngineLoop.RunFrame(0.02f);

            Assert.NotEmpty(png);
            Assert.Equal(textures, Resources.FindObjectsOfTypeAll<Texture2D>().Length);
        }
    }
}
