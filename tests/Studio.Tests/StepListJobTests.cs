using System.Linq;
using UndoRedo;
using Xunit;

namespace Studio.Tests
{
    /// <summary>
    /// The step list's jobs (steps reordered, parts moved between steps, the model shown up
    /// to a step) through the wrapper as the step list calls it, on a model of three steps.
    /// </summary>
    [Collection("Engine")]
    public partial class StepListJobTests : BuildModeModelTests
    {
        public StepListJobTests() : base("tower.mpd",
            "0 FILE tower.ldr", "0 Name: tower.ldr",
            "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 STEP",
            "1 1 0 -24 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 STEP",
            "1 2 0 -48 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 STEP",
            "0 NOFILE", "0 FILE block.ldr", "0 Name: block.ldr", "0 NOFILE")
        {
        }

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

        /// <summary>Reorder: the first step dropped below the last ends last; an undo puts it back.</summary>
        [Fact]
        public void FirstStepDroppedAfterTheLast_EndsLastAndUndoPutsItBack()
        {
            var steps = _file.ActiveModel.Steps.ToList();

            // A step above the drop's target step goes to the target's index (StepList.MoveSelectedStepsToStep).
            BelleMexWrapper.Instance.changeStepIndex(steps[0], _file.ActiveModel.Steps.IndexOf(steps[2]));

            Assert.Equal(new[] { steps[1], steps[2], steps[0] }, _file.ActiveModel.Steps);
            _container.Resolve<IUndoRedoService>().Undo();
            Assert.Equal(steps, _file.ActiveModel.Steps);
        }

        /// <summary>Remove: the second and first steps, selected in that order, removed together (MenuHandler.HandleRemoveStep); an undo puts both back in place.</summary>
        [Fact]
        public void StepsSelectedLastFirstAndRemoved_UndoPutsThemBackInPlace()
        {
            var steps = _file.ActiveModel.Steps.ToList();

            BelleMexWrapper.Instance.removeSteps(new System.Collections.Generic.HashSet<LDrawStep> { steps[1], steps[0] });

            Assert.Equal(new[] { steps[2] }, _file.ActiveModel.Steps);
            _container.Resolve<IUndoRedoService>().Undo();
            Assert.Equal(steps, _file.ActiveModel.Steps);
        }

        /// <summary>Merge: the three steps merged (Ins_MenuHandler.HandleMergeStep), undone and redone, are one step again, and a second undo splits them again.</summary>
        [Fact]
        public void ThreeStepsMergedUndoneAndRedone_CanBeUndoneAgain()
        {
            var steps = _file.ActiveModel.Steps.ToList();
            var undoRedo = _container.Resolve<IUndoRedoService>();
            BelleMexWrapper.Instance.mergeSteps(steps);
            undoRedo.Undo();

            undoRedo.Redo();

            Assert.Equal(new[] { steps[0] }, _file.ActiveModel.Steps);
            Assert.Equal(3, steps[0].SubParts.Count);
            undoRedo.Undo();
            Assert.Equal(steps, _file.ActiveModel.Steps);
        }
    }
}
