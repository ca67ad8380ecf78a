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
    /// <summary>The home screen as its installers build it from the layouts the start ships.</summary>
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

        /// <summary>A set's images arrive with one fewer than its placeholders while the last is shown: the slide show takes the shorter list.</summary>
        [Fact]
        public void SetImagesWithOneFailedDownloadReplaceThePlaceholdersWhileTheLastIsShown()
        {
            var slideShow = HomeScreenListTests.CreateView(_folder).LEGOSetDetailsTab.ModelImageSlideShow;
            slideShow.Slides = new Studio.UI.Components.ImageSlideData[3];
            slideShow.CurrentSlide.Value = 2;

            slideShow.Slides = new Studio.UI.Components.ImageSlideData[2];

            Assert.Equal(2, slideShow.SlideList.Count);
            Assert.InRange(slideShow.CurrentSlide.Value, -1, 1);
        }

        /// <summary>A model description with a named anchor (no href) still shows its text.</summary>
        [Fact]
        public void ModelDescriptionWithAnAnchorWithoutLinkShowsItsText()
        {
            var description = HomeScreenListTests.CreateView(_folder).ModelDetailsTab.ModelDescription;

            description.AddHTML("<p>Built in <a name=\"top\">2024</a> from 40 parts.</p>");

            var label = description.ParentElement.Q<Label>();
            Assert.NotNull(label);
            Assert.Equal("Built in 2024 from 40 parts.", label.text);
        }
    }
}
