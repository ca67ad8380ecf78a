using System;
using System.IO;
using Studio.Startup.UIInstallers;
using Studio.UI;
using Studio.UI.Handler;
using Studio.View.Data;
using Studio.View.Dialogs;
using Studio.View.Overlay;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Studio.Tests
{
    /// <summary>The home screen (ST10, OT1) as its installers build it from the layouts the start ships.</summary>
    [Collection("Engine")]
    public class HomeScreenViewTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "homescreen-" + Guid.NewGuid().ToString("N"));

        private readonly EngineScene _scene = new EngineScene("BuildMode");

        public void Dispose()
        {
            _scene.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void HomeScreenBuildsFromItsLayoutAndItsDisplayOnStartToggleChangesTheSetting()
        {
            var view = HomeScreenListTests.CreateView(_folder);
            var displayOnStart = view.DisplayOnStart.Value;
            ViewInput.Click(view.DisplayOnStartToggle);

            Assert.Equal(!displayOnStart, view.DisplayOnStart.Value);
        }
    }
}
