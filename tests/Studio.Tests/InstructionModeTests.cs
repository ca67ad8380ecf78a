using System;
using Studio.Start;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Instruction mode's windows, loaded from the prefabs the start builds, clicked as the mouse would.</summary>
    [Collection("Engine")]
    public class InstructionModeTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene(build: () =>
        {
            var root = new GameObject("UI Root");
            root.AddComponent<UIRoot>();
            new GameObject("PanelForOverlay").transform.SetParent(root.transform, false);
        }, prefabs: true);

        public void Dispose() => _scene.Dispose();

        /// <summary>The preferences window opened and its flip-symbol box clicked; the preference's value before the click.</summary>
        private static Ins_PreferencesWindow OpenPreferencesAndTickFlipSymbol(out InstructionMakerPref pref, out bool before)
        {
            // The program's preferences, as its installer makes them (their stores are not reached here).
            if (Studio.Application.Configuration.Path.StudioPath.CachedApplicationDataDirectory.Instance == null)
            {
                new Studio.Application.Configuration.Path.StudioPath.CachedApplicationDataDirectory(System.IO.Path.GetTempPath());
            }
            pref = (Preferences.Instance ?? new Preferences(null, null, null, null, null)).InstructionMakerPref;
            before = pref.IsAddFlipSymbolUponChangingOrientation;
            var window = Ins_PreferencesWindow.Instantiate();
            EngineLoop.RunFrame(0.02f);

            UICamera.Click(window.transform.Find("Contents/AutoFlipSymbol").gameObject);
            return window;
        }

        [Fact]
        public void PreferencesWindow_TheFlipSymbolBoxTogglesThePreferenceAndOkayKeepsIt()
        {
            var window = OpenPreferencesAndTickFlipSymbol(out var pref, out var before);
            UICamera.Click(window.transform.Find("Contents/Okay").gameObject);
            EngineLoop.RunFrame(0.02f);

            Assert.Equal(!before, pref.IsAddFlipSymbolUponChangingOrientation);
            Assert.False(window);
            pref.IsAddFlipSymbolUponChangingOrientation = before;
        }

        /// <summary>The flip-symbol box toggled, then the window closed by its title's button and the question answered Don't Save, takes the toggle back.</summary>
        [Fact]
        public void PreferencesWindow_TheFlipSymbolBoxClosedWithoutSaving_IsTakenBack()
        {
            var window = OpenPreferencesAndTickFlipSymbol(out var pref, out var before);
            UICamera.Click(window.transform.Find("Title/CloseButton").gameObject);
            EngineLoop.RunFrame(0.02f);
            var question = GameObject.Find("SaveNoCancelMessageDialog(Clone)");
            Assert.NotNull(question);
            UICamera.Click(question.transform.Find("Don't Save").gameObject);
            EngineLoop.RunFrame(0.02f);

            Assert.Equal(before, pref.IsAddFlipSymbolUponChangingOrientation);
            Assert.False(window);
            pref.IsAddFlipSymbolUponChangingOrientation = before;
        }
    }
}
