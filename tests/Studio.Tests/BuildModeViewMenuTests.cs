using System;
using System.IO;
using Studio.Application.Preferences;
using Studio.Start;
using Studio.Startup.ScriptableObjectInstallers;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>Build mode's view jobs on the settings the start gives the scene's installers.</summary>
    [Collection("Engine")]
    public class BuildModeViewMenuTests : IDisposable
    {
        private readonly ModelFileLoadingTests _files = new ModelFileLoadingTests();

        public BuildModeViewMenuTests()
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
        /// VW5: the ground of the build-mode preferences installer, as the start configures it, starts
        /// sized to the model (32 x 32 studs when chosen by hand), and the ground key's handlers
        /// (Ctrl+B) hide and show it.
        /// </summary>
        [Fact]
        public void Ground_IsSizedToTheModelAndTheGroundKeysHandlersHideAndShowIt()
        {
            var folder = Path.GetDirectoryName(_files.Write("unused", ""));
            var installer = ScriptableObject.CreateInstance<BuildModePreferencesScriptableObjectInstaller>();
            SceneBuilder.FillSerializedFields(installer, new DataFolders(folder, "http://127.0.0.1:1"));
            PlayerSettings.Apply(installer);
            // The asset the installer binds (with its other preferences, which need the preference store).
            var basePlate = (IBasePlatePreferences)typeof(BuildModePreferencesScriptableObjectInstaller)
                .GetField("_basePlatePreferences", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(installer);
            var container = new DiContainer();
            container.Bind<IBasePlatePreferences>().FromInstance(basePlate);
            var file = ModelFileLoadingTests.Load(_files.Write("block.ldr", "0 Name: block.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block2.ldr"));
            MenuHandlerTests.InstallBuildMode(container, folder, file);

            // What the preferences start from (and go back to on a reset).
            var defaults = basePlate.DefaultData;
            Assert.True(defaults.IsAutoSized);
            Assert.Equal((32, 32), (defaults.ManualStudSizeX, defaults.ManualStudSizeZ));
            Assert.False(defaults.IsHidden);

            MenuHandler.Current.HandleHideGround();
            Assert.True(basePlate.IsHidden.Value);
            MenuHandler.Current.HandleShowGround();
            Assert.False(basePlate.IsHidden.Value);
        }
    }
}
