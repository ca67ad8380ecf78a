using System;
using Studio.Start;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>The program's NGUI dialogs, loaded from the prefabs the start builds, clicked as the mouse would.</summary>
    [Collection("Engine")]
    public class DialogPrefabTests : IDisposable
    {
        public DialogPrefabTests()
        {
            EngineLoop.Reset();
            EngineLoop.RegisterScene(0, "Test", () => new GameObject("UI Root").AddComponent<UIRoot>());
            EngineLoop.Start();
            Resources.AssetSource = (path, type) => SceneBuilder.PrefabAsset(path, type, null);
            EngineLoop.RunFrame(0.02f);
        }

        public void Dispose()
        {
            UICamera.filterEventNotifyByTag.Clear();
            EngineLoop.Reset();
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
    }
}
