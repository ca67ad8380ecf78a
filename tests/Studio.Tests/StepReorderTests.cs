using System;
using System.Linq;
using Script.Services;
using UndoRedo;
using Xunit;

namespace Studio.Tests
{
    /// <summary>
    /// A step dropped below the last step of the step list (E22): the step list's drop moves it
    /// through the wrapper, as the program binds it, and an undo puts it back.
    /// </summary>
    [Collection("Engine")]
    public class StepReorderTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene(preferences: true);

        public void Dispose() => _scene.Dispose();

        [Fact]
        public void FirstStepDroppedAfterTheLast_EndsLastAndUndoPutsItBack()
        {
            var file = _scene.OpenModel("tower.mpd",
                "0 FILE tower.ldr", "0 Name: tower.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 STEP",
                "1 1 0 -24 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 STEP",
                "1 2 0 -48 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 STEP",
                "0 NOFILE", "0 FILE block.ldr", "0 Name: block.ldr", "0 NOFILE");
            var steps = file.ActiveModel.Steps.ToList();

            // A step above the drop's target step goes to the target's index (StepList.MoveSelectedStepsToStep).
            BelleMexWrapper.Instance.changeStepIndex(steps[0], file.ActiveModel.Steps.IndexOf(steps[2]));

            Assert.Equal(new[] { steps[1], steps[2], steps[0] }, file.ActiveModel.Steps);
            _scene.Container.Resolve<IUndoRedoService>().Undo();
            Assert.Equal(steps, file.ActiveModel.Steps);
        }
    }
}
