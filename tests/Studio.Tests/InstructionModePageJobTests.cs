using System;
using Studio.Application.Configuration;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Start;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Instruction mode's entry, exit and page jobs, on the program's menu handlers, services and the start's prefabs.</summary>
    [Collection("Engine")]
    public class InstructionModePageJobTests : IDisposable
    {
        private static readonly string[] Tower =
        {
            "0 FILE tower.ldr", "0 Name: tower.ldr",
            "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "0 STEP",
            "1 1 0 -24 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "0 STEP", "0 NOFILE",
        };

        private readonly EngineScene _scene = new EngineScene(build: EngineScene.BuildUIRoot, prefabs: true, preferences: true);
        private int _loadedScene = -1;
        private RenderManager _renderManager;

        public void Dispose()
        {
            _renderManager?.Dispose();
            _scene.Dispose();
        }

        /// <summary>IM1: Instruction Maker, confirmed with Okay, asks the scene loading service for instruction mode.</summary>
        [Fact]
        public void InstructionMakerOkayLoadsInstructionMode()
        {
            _scene.Container.BindInterfacesTo<SceneLoadingService>().AsSingle();
            OpenModelWithScenes();

            MenuHandler.Current.HandleInstMaker();
            EngineLoop.RunFrame(0.02f);
            UICamera.Click(SceneBuilder.FindByPath("UI Root/PanelForOverlay/SwitchingInstructionModeDialog(Clone)/Okay"));
            EngineLoop.RunFrame(0.02f);

            Assert.Equal(SceneLoadingService.InstructionModeSceneIndex, _loadedScene);
        }

        /// <summary>IM2: Exit in instruction mode drops its worlds and goes back to build mode.</summary>
        [Fact]
        public void ExitInstructionMakerLoadsBuildMode()
        {
            OpenModelWithScenes();
            Ins_GameWorldForStepEditor.Current = Inactive<Ins_GameWorldForStepEditor>();
            Ins_GameWorldForRenderStepPreview.Current = Inactive<Ins_GameWorldForRenderStepPreview>();
            MenuHandlerTests.BindNothingForTheOtherServicesOf(_scene.Container, typeof(Ins_MenuHandler));
            var handler = _scene.Container.InstantiateComponentOnNewGameObject<Ins_MenuHandler>("Ins_MenuHandler");

            handler.HandleExitInstMaker();
            EngineLoop.RunFrame(0.02f);

            Assert.Equal(SceneLoadingService.BuildModeSceneIndex, _loadedScene);
        }

        /// <summary>Opens the tower in build mode's services, with the render queue and scenes 1 and 2 registered to note their load.</summary>
        private void OpenModelWithScenes()
        {
            EngineLoop.RegisterScene(1, "BuildMode", () => _loadedScene = 1);
            EngineLoop.RegisterScene(2, "InstructionMode", () => _loadedScene = 2);
            _scene.Container.Bind<Preferences>().FromInstance(new Preferences(null, null, null, null, null));
            _scene.OpenModel("tower.ldr", Tower);
            var folder = _scene.Folder;
            var pov = new PovRayApplicationPaths();
            SceneBuilder.FillSerializedFields(pov, new DataFolders(folder, "http://127.0.0.1:9"));
            _renderManager = new RenderManager(folder, folder, null, null, new StudioPath.PhotorealisticRendererDirectory(folder),
                new StudioPath.PhotorealisticRendererBinary(folder), new StudioPath.CustomColorSettings(folder), pov,
                null, null, null, null, null);
        }

        private static T Inactive<T>() where T : MonoBehaviour
        {
            var gameObject = new GameObject(typeof(T).Name);
            gameObject.SetActive(false);
            return gameObject.AddComponent<T>();
        }
    }
}
