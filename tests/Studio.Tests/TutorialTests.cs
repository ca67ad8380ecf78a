using System;
using System.Linq;
using Studio.Start;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>The interactive tutorial, on the building palette the start builds.</summary>
    [Collection("Engine")]
    public class TutorialTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene(build: () => new GameObject("UI Root").AddComponent<UIRoot>(), prefabs: true);

        public void Dispose() => _scene.Dispose();

        /// <summary>
        /// The search mission covers the palette's gallery and title controls with the program's
        /// guards, which it finds under the palette's Container_Insert, and leaves the search box free.
        /// </summary>
        [Fact]
        public void SearchMission_GuardsThePaletteButNotItsSearchBox()
        {
            BuildModePalette.Build(GameObject.Find("UI Root"));
            EngineLoop.RunFrame(0.02f);

            Tutorial_EventGuard.BlockBottomPanelWOSearchBox();

            var guarded = UnityEngine.Object.FindObjectsOfType<Tutorial_EventGuard>().Select(guard => guard.transform.parent.parent.name).OrderBy(name => name);
            Assert.Equal(new[] { "ColorTile_Mini", "Filter", "GalleryView", "TextureSize" }, guarded);
        }
    }
}
