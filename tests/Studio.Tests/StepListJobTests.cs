using System;
using System.Linq;
using UndoRedo;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>
    /// The step list's part jobs (E22, E23) through the wrapper as the step list calls it, on a model
    /// of three steps opened through the loader chain, with the services bound as the installers bind them.
    /// </summary>
    [Collection("Engine")]
    public class StepListJobTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene(preferences: true);
        private readonly DiContainer _container;
        private readonly LDrawFile _file;

        public StepListJobTests()
        {
            _container = _scene.Container;
            _file = _scene.OpenModel("tower.mpd",
                "0 FILE tower.ldr", "0 Name: tower.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 STEP",
                "1 1 0 -24 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 STEP",
                "1 2 0 -48 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 STEP",
                "0 NOFILE", "0 FILE block.ldr", "0 Name: block.ldr", "0 NOFILE");
        }

        public void Dispose() => _scene.Dispose();

        /// <summary>A part of the last step dropped on the first step's row (StepList.MoveSelectedBricksToStep) moves there; an undo moves it back.</summary>
        [Fact]
        public void PartDroppedOnTheFirstStep_MovesIntoItAndUndoPutsItBack()
        {
            var steps = _file.ActiveModel.Steps.ToList();
            var moved = steps[2].SubParts.Single();
            _container.Resolve<SelectionManager>().addToSelection(moved, false);

            BelleMexWrapper.Instance.updateStepInfo(steps[0], steps[0].SubParts.Concat(_container.Resolve<SelectionManager>().SortedSelectingList).ToList());

            Assert.Same(steps[0], moved.ParentStep);
            Assert.Equal(2, steps[0].SubParts.Count);
            _container.Resolve<IUndoRedoService>().Undo();
            Assert.Same(steps[2], moved.ParentStep);
            Assert.Single(steps[0].SubParts);
        }

        /// <summary>
        /// Show only up to the chosen step (StepList.HandleOnClickStep): the parts of the later steps
        /// are hidden, and turning it off (HandleOnChangedShowByStep) shows them again.
        /// </summary>
        [Fact]
        public void ShownUpToTheSecondStep_HidesTheThirdStepsPartUntilTurnedOff()
        {
            var parts = _file.ActiveModel.SubLDrawPartsList.ToList();
            // The tab bar keeps the hidden parts of the file its tab shows (Tabbar.cs sets it on opening).
            _container.Resolve<TabbarManager>().currentOpeningLDrawFile = _file;

            BelleMexWrapper.Instance.showAllBricks(false);
            BelleMexWrapper.Instance.showOnlySelectedBricks(parts.Take(2).ToList());

            Assert.Equal(new[] { false, false, true }, parts.Select(part => part.IsHided));
            BelleMex.Instance.showAllBricks();
            Assert.All(parts, part => Assert.False(part.IsHided));
        }
    }
}
