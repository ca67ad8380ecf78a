using System;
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
        private readonly EngineScene _scene = new EngineScene(preferences: true);

        public void Dispose() => _scene.Dispose();

        /// <summary>
        /// The ground of the build-mode preferences installer, as the start configures it, starts
        /// sized to the model (32 x 32 studs when chosen by hand), and the ground key's handlers
        /// (Ctrl+B) hide and show it.
        /// </summary>
        [Fact]
        public void Ground_IsSizedToTheModelAndTheGroundKeysHandlersHideAndShowIt()
        {
            var installer = ScriptableObject.CreateInstance<BuildModePreferencesScriptableObjectInstaller>();
            SceneBuilder.FillSerializedFields(installer, new DataFolders(_scene.Folder, "http://127.0.0.1:1"));
            PlayerSettings.Apply(installer);
            // The asset the installer binds (with its other preferences, which need the preference store).
            var basePlate = (IBasePlatePreferences)typeof(BuildModePreferencesScriptableObjectInstaller)
                .GetField("_basePlatePreferences", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(installer);
            _scene.Container.Bind<IBasePlatePreferences>().FromInstance(basePlate);
            _scene.OpenModel("block.ldr", "0 Name: block.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block2.ldr");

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
