// Pending: compiles once LDrawPart (and with it SelectionManager) is in the build; then it moves to
// tests/Studio.Tests/BuildModeTests.cs.
using System.Collections.Generic;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Selecting parts in build mode, through SelectionManager as the program joins it.</summary>
    public class BuildModeSelectionTests
    {
        [Fact]
        public void SelectingPartsMarksThemSelectedAndClearingPreparesWhileTheyAreStillSelected()
        {
            var selection = new SelectionManager();
            var first = new LDrawPart();
            var second = new LDrawPart();
            var reported = new List<LDrawPart>();
            // Step list rows follow a part's selection through this event.
            first.onSelectionStateChanged += part => reported.Add(part);
            var changes = 0;
            EventDelegate.Add(selection.onChanged, () => changes++);

            selection.addToSelection(new List<LDrawPart> { first, second, first });

            Assert.Equal(2, selection.SelectingCount);
            Assert.Same(first, selection.HeaderBrick);
            Assert.True(first.IsSelected);
            Assert.True(second.IsSelected);
            Assert.Equal(1, changes);

            // A drag in progress is cancelled from onPrepareClear, which needs the parts still
            // selected.
            var countWhenPreparing = -1;
            selection.onPrepareClear += () => countWhenPreparing = selection.SelectingCount;
            selection.clearSelection();

            Assert.Equal(2, countWhenPreparing);
            Assert.Equal(0, selection.SelectingCount);
            Assert.False(first.IsSelected);
            Assert.Null(selection.HeaderBrick);
            Assert.Equal(new[] { first, first }, reported);
            Assert.Equal(2, changes);
        }
    }
}
