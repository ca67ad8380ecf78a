using System;
using System.IO;
using System.Linq;
using Script.Services;
using UndoRedo;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>
    /// A step dropped below the last step of the step list (E22): the step list's drop moves it
    /// through the wrapper, as the program binds it, and an undo puts it back.
    /// </summary>
    [Collection("Engine")]
    public class StepReorderTests : IDisposable
    {
        private readonly ModelFileLoadingTests _files = new ModelFileLoadingTests();
        private readonly DiContainer _container = new DiContainer();

        public StepReorderTests()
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

        [Fact]
        public void FirstStepDroppedAfterTheLast_EndsLastAndUndoPutsItBack()
        {
            var file = ModelFileLoadingTests.Load(_files.Write("tower.mpd",
                "0 FILE tower.ldr", "0 Name: tower.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 STEP",
                "1 1 0 -24 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 STEP",
                "1 2 0 -48 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 STEP",
                "0 NOFILE", "0 FILE block.ldr", "0 Name: block.ldr", "0 NOFILE"));
            MenuHandlerTests.InstallBuildMode(_container, Path.GetDirectoryName(_files.Write("unused", "")), file);
            var steps = file.ActiveModel.Steps.ToList();

            // A step above the drop's target step goes to the target's index (StepList.MoveSelectedStepsToStep).
            BelleMexWrapper.Instance.changeStepIndex(steps[0], file.ActiveModel.Steps.IndexOf(steps[2]));

            Assert.Equal(new[] { steps[1], steps[2], steps[0] }, file.ActiveModel.Steps);
            _container.Resolve<IUndoRedoService>().Undo();
            Assert.Equal(steps, file.ActiveModel.Steps);
        }
    }
}
