using System;
using Script.UI_Script.RightPanel.ColorPalette;
using Studio.Start;
using Studio.Startup.MonoInstallers;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Build mode's colour finder and reference images, on the objects the start builds.</summary>
    [Collection("Engine")]
    public class ColorFinderTests : IDisposable
    {
        private readonly ModelFileLoadingTests _files = new ModelFileLoadingTests();

        public ColorFinderTests()
        {
            Environment.SetEnvironmentVariable("UNITYENGINE_PLAYERPREFS_PATH", _files.Write("PlayerPrefs.json", "{}"));
            EngineLoop.Reset();
            EngineLoop.RegisterScene(0, "Test", () => { });
            EngineLoop.Start();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("UNITYENGINE_PLAYERPREFS_PATH", null);
            _files.Dispose();
        }

        /// <summary>
        /// The build-mode installer, as the start fills it, binds the scene's colour finder; the
        /// finder's filter button opens the filter dialog on the filter settings the installer binds,
        /// and the dialog's On button turns the filter on.
        /// </summary>
        [Fact]
        public void TheFinderOfTheInstallerOpensTheFilterDialogOnTheInstallersSettings()
        {
            new GameObject("UI Root").AddComponent<UIRoot>();
            var holder = new GameObject("SceneContext");
            holder.SetActive(false);
            var installer = holder.AddComponent<StudioForAllMonoInstaller>();
            SceneBuilder.FillSerializedFields(installer, new DataFolders(System.IO.Path.GetDirectoryName(_files.Write("unused", "")), "http://127.0.0.1:1"));
            PlayerSettings.Apply(installer);
            var finder = (ColorFinder)typeof(StudioForAllMonoInstaller).GetField("_colorFinder", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(installer);
            var config = (ColorPaletteFilterConfig)typeof(StudioForAllMonoInstaller).GetField("_colorPaletteFilterConfigScriptableObject", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(installer);
            var filter = finder.transform.Find("CP_Filter").GetComponent<CPFilter>();
            EngineLoop.RunFrame(0.02f);
            // Shown, as the current colour's indicator shows it (its Start hides it).
            finder.gameObject.SetActive(true);

            UICamera.Click(filter.filterButton.gameObject);
            EngineLoop.RunFrame(0.02f);
            var dialog = filter.GetComponentInChildren<ColorPaletteFilterConfigDialog>();
            Assert.NotNull(dialog);
            Assert.False(config.IsOn);
            UICamera.Click(dialog.transform.Find("On").gameObject);

            Assert.True(config.IsOn);
        }
    }
}
