/*
 * Builds a check box by hand, a root object with a child box sprite, and clicks it twice through
 * UICamera.Click. The clicks check that the checked state, the sprite name and the click event
 * stay in step.
 */
using System.Reflection;
using PriviNex.UI;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>NGUI controls of the program, clicked through UICamera as the mouse would.</summary>
    public class NguiControlTests
    {
        [Fact]
        public void ClickOnCheckBoxChecksItShowsTheCheckedSpriteAndReportsIt()
        {
            var checkBoxObject = new GameObject("CheckBox");
            var box = new GameObject("Box").AddComponent<UISprite>();
            box.transform.SetParent(checkBoxObject.transform);
            box.spriteName = "checkbox-unchecked";
            var checkBox = checkBoxObject.AddComponent<CheckBoxUIBehaviour>();
            // The scene wires the box sprite into the serialized field.
            typeof(CheckBoxUIBehaviour).GetField("boxSprite", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(checkBox, box);
            CheckBoxUIBehaviour reported = null;
            var wasCheckedWhenReported = false;
            checkBox.OnClicked += c =>
            {
                reported = c;
                // The value is recorded inside the handler, so the test proves IsChecked has
                // already changed when OnClicked fires.
                wasCheckedWhenReported = c.IsChecked;
            };

            UICamera.Click(checkBoxObject);

            Assert.True(checkBox.IsChecked);
            Assert.Equal("checkbox-checked", box.spriteName);
            Assert.Same(checkBox, reported);
            Assert.True(wasCheckedWhenReported);

            UICamera.Click(checkBoxObject);

            Assert.False(checkBox.IsChecked);
            Assert.Equal("checkbox-unchecked", box.spriteName);
            // DestroyImmediate on the root also removes the child box.
            Object.DestroyImmediate(checkBoxObject);
        }
    }
}
