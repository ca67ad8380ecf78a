using System;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>The program's NGUI dialogs, loaded from the prefabs the start builds, clicked as the mouse would.</summary>
    [Collection("Engine")]
    public class DialogPrefabTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene(build: () => new GameObject("UI Root").AddComponent<UIRoot>(), prefabs: true);

        public void Dispose()
        {
            UICamera.filterEventNotifyByTag.Clear();
            _scene.Dispose();
        }

        [Fact]
        public void TextInputWindow_OkayHandsOnTheTypedNameAndCloses()
        {
            var window = TextInputWindow.Instantiate("Submodel name", "Create submodel");
            window.DefaultText = "Submodel 1";
            string submitted = null;
            window.onSubmit += name => submitted = name;
            EngineLoop.RunFrame(0.02f);

            window.inputText.value = "Roof";
            UICamera.Click(GameObject.Find("TextInputWindow(Clone)").transform.Find("Panel/Okay").gameObject);
            EngineLoop.RunFrame(0.02f);

            Assert.Equal("Roof", submitted);
            Assert.False(window);
            Assert.Empty(UICamera.filterEventNotifyByTag);
        }

        /// <summary>
        /// A failed save's message holds back the shortcuts (its event tag) while it is open; its
        /// Okay button must pass that tag, or the message stays and no key is handled again.
        /// </summary>
        [Fact]
        public void OkayWindow_OkayClosesTheMessageAndLetsTheKeysThroughAgain()
        {
            var window = OkayWindow.Instantiate("Fail to save this model.", "Save");
            bool? submitted = null;
            window.OnSubmit += result => submitted = result;
            EngineLoop.RunFrame(0.02f);
            Assert.NotEmpty(UICamera.filterEventNotifyByTag);

            UICamera.Click(window.transform.Find("Panel/Okay").gameObject);
            EngineLoop.RunFrame(0.02f);

            Assert.True(submitted);
            Assert.False(window);
            Assert.Empty(UICamera.filterEventNotifyByTag);
        }

        /// <summary>Closing a modified file asks Save, Don't Save or Cancel; Don't Save answers false.</summary>
        [Fact]
        public void SaveNoCancelMessageDialog_DontSaveSubmitsFalse()
        {
            var dialog = SaveNoCancelMessageDialog.Instantiate();
            dialog.Text = "Do you want to save changes?";
            bool? submitted = null;
            dialog.onSubmit += save => submitted = save;
            EngineLoop.RunFrame(0.02f);

            UICamera.Click(dialog.transform.Find("Don't Save").gameObject);
            EngineLoop.RunFrame(0.02f);

            Assert.False(submitted);
            Assert.False(dialog);
        }
    }
}
