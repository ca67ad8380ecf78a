/*
 * Opens a model in a build-mode scene that has the UI root, prefabs and preferences, then binds
 * the overlay shadow panel and adds a FileBrowserHelper. It picks Export As Collada from
 * MenuHandler.Current and runs one frame so the dialog appears under the overlay panel. The test
 * invokes the dialog's export button and listens on FileBrowserHelper's static event to confirm
 * the file dialog was asked for, then waits until the dialog has been destroyed.
 */
using System;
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
            // A single frame is enough for the dialog to appear under PanelForOverlayDepth1.
            EngineLoop.RunFrame(0.02f);

            var dialog = Studio.Start.SceneBuilder.FindByPath("UI Root/PanelForOverlayDepth1/Collada_ExportDialog(Clone)").GetComponent<ColladaExportDialog>();
            // The exportButton field must be the SBButton on the child named exportButton, which
            // is the one invoked below.
            Assert.Same(dialog.exportButton, dialog.transform.Find("exportButton").GetComponent<SBButton>());
            var asked = false;
            void Asked() => asked = true;
            // FileBrowserOpened is static, so the handler is removed in finally and cannot fire in
            // later tests.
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
            // A destroyed engine object compares as false, so this waits until the dialog closes
            // itself.
            EngineScene.RunFramesUntil(() => !dialog);
        }
    }
}
