/*
 * Tests the UI Toolkit YesNoDialog on a layout loaded from disk, with the TreeViewRoot and
 * ShadowRoot doubles standing in for the screen. BuildDialog gives back the doubles along with the
 * dialog, so tests can check that a click both reports the answer and tears the view down.
 */
using System;
using System.IO;
using Studio.UI;
using Studio.View.Dialogs;
using Studio.View.Overlay;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Studio.Tests
{
    // The build-mode scene has a global YesNoDialog of its own; this is the UI Toolkit one.
    using YesNoDialog = Studio.View.Dialogs.YesNoDialog;

    public class ToolkitViewTests
    {
        private static (YesNoDialog Dialog, TreeViewRoot Root, ShadowRoot Shadows) BuildDialog()
        {
            // The layout is read from a Uxml folder beside the test binaries, not found by walking
            // up the tree.
            var asset = VisualTreeAsset.LoadFromFile(Path.Combine(AppContext.BaseDirectory, "Uxml", "YesNoDialog.uxml"));
            var root = new TreeViewRoot(asset.CloneTree());
            var shadows = new ShadowRoot();
            // No text is given for the No button, so the test expects its default label.
            var data = new IYesNoDialog.InitializationData { Title = "Delete model", Content = "Delete it for good?", YesButtonText = "Delete" };
            return (new YesNoDialog(root, shadows, data), root, shadows);
        }

        [Fact]
        public void YesButtonClickSubmitsTrueAndClosesTheDialog()
        {
            var (dialog, root, shadows) = BuildDialog();
            bool? submitted = null;
            dialog.Submitted += value => submitted = value;
            // The result is requested before the click so it is already complete afterwards, and
            // GetResult does not block.
            var result = dialog.AwaitResultAsync();

            Assert.Equal("Delete", dialog.YesButton.text);
            Assert.Equal("No", dialog.NoButton.text);
            ViewInput.Click(dialog.YesButton);

            Assert.True(submitted);
            Assert.True(result.GetAwaiter().GetResult());
            Assert.True(root.IsDestroyed);
            // The dialog's overlay shadow is the last one the ShadowRoot created.
            Assert.True(shadows.Last.Disposed);
        }

        [Fact]
        public void CloseButtonClickSubmitsFalse()
        {
            var (dialog, root, _) = BuildDialog();
            bool? submitted = null;
            dialog.Submitted += value => submitted = value;

            // The close button has no field of its own, so it is looked up by PopupView's name
            // constant.
            ViewInput.Click(root.RootVisualElement.Q<Button>(PopupView.CloseButtonName));

            Assert.False(submitted);
            Assert.True(root.IsDestroyed);
        }
    }
}
