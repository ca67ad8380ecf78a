using System;
using System.IO;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Start;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>The building palette's own colour, on the palette the start builds.</summary>
    [Collection("Engine")]
    public class BuildingPaletteColourTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene(prefabs: true, preferences: true);

        public void Dispose() => _scene.Dispose();

        /// <summary>
        /// A colour picked for the palette's colour tile (its finder's pick, or a favourite colour's
        /// key) becomes the tile's colour and the building palette's, which its uncoloured parts take
        /// when dragged in, and is kept in the preferences.
        /// </summary>
        [Fact]
        public void ColourPickedForThePalettesColourTile_IsTheBuildingPaletteColour()
        {
            _scene.Container.Bind<Preferences>().FromInstance(new Preferences(null, null, null, null, null));
            _scene.OpenModel("model.ldr", "0 Model", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat");
            new StudioColorLibrary(new StudioPath.CustomColorDirectory(_scene.Folder), new StudioPath.AppDirectory(Path.Combine(AppContext.BaseDirectory, "Data")),
                _scene.Container.Resolve<StudioPath.CachedApplicationDataDirectory>(), _scene.Container.Resolve<IFileSystemService>()).Initialize();
            var uiRoot = new GameObject("UI Root");
            BuildModePalette.Build(uiRoot);
            var tile = uiRoot.transform.Find("BuildingPalettePanel/Container_Insert/Title/ColorTile_Mini").GetComponent<ColorTileForBuildingPalette>();

            tile.HandleColorSelected(4);

            Assert.Equal(4, tile.m_ColorTile.LDrawColorCode);
            Assert.Equal(4, BelleMex.Instance.BuildingPaletteColor.Value.LDrawColorCode);
            Assert.Equal(4, Preferences.Instance.BelleMexConfig.PaletteColorCode);
        }
    }
}
