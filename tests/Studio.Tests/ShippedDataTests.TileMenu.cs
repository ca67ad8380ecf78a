using System.IO;
using System.Linq;
using Script.Bucket;
using Services.LDraw;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Start;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    public partial class ShippedDataTests
    {
        /// <summary>
        /// A part tile's menu, as the start builds the tile and its menu, hides the part from the
        /// Main palette (with the hide alert) and, in the Hidden Parts palette, restores it.
        /// </summary>
        [Fact]
        public void TileMenuDelete_HidesThePartFromMainAndRestoresItFromHiddenParts()
        {
            var palettes = InstallPalettes();
            var tile = Tile(palettes.MainPalette, "brick2x2.dat");
            var item = tile.BucketItem;

            ChooseFromTileMenu(tile, "Delete");

            Assert.Contains(item, palettes.HiddenParts.AllBucketItemList);
            Assert.DoesNotContain(item, palettes.MainPalette.Buckets.SelectMany(category => category.AllBucketItemList));
            Assert.NotNull(Object.FindObjectOfType<AlertWindowWithCheckBox>());
            tile.CurrentPalette = palettes.ActiveBuildingPalette = palettes.HiddenParts;

            UICamera.Click(Object.FindObjectOfType<AlertWindowWithCheckBox>().transform.Find("Panel/Okay").gameObject);
            EngineLoop.RunFrame(0.02f);
            ChooseFromTileMenu(tile, "Delete");

            Assert.Empty(palettes.HiddenParts.AllBucketItemList);
            Assert.Contains(item, palettes.MainPalette.Buckets.SelectMany(category => category.AllBucketItemList));
        }

        /// <summary>
        /// A custom palette's row, as the start builds it, shows its Delete under the pointer; its
        /// confirmation's Delete removes the palette.
        /// </summary>
        [Fact]
        public void CustomPaletteDelete_RemovesThePaletteAfterItsConfirmation()
        {
            var palettes = InstallPalettes();
            var walls = palettes.CreateNewPalette("Walls");
            var row = Object.Instantiate(Resources.Load<GameObject>("BuildingPalette_PaletteItem"));
            row.GetComponent<BuildingPalette_FolderItem>().BrickPalette = walls;
            EngineLoop.RunFrame(0.02f);

            UICamera.hoveredObject = row;
            UICamera.Click(row.transform.Find("Delete").gameObject);
            EngineLoop.RunFrame(0.02f);
            UICamera.Click(Object.FindObjectOfType<DeleteCancelMessageDialog>().transform.Find("Panel/Delete").gameObject);

            Assert.Null(palettes.GetPalette("Walls"));
            Assert.DoesNotContain(walls, palettes.Palettes);
        }

        /// <summary>
        /// A category tab's "Reset to default" reads the category definition's default order
        /// again; a category the definition gives no XP order (a new parts update's file) is passed
        /// over and the BL order is still reset.
        /// </summary>
        [Fact]
        public void CategoryResetToDefault_PassesOverACategoryWithoutAnXPOrder()
        {
            var update = Directory.CreateDirectory(Path.Combine(_work, "Updates", "1")).FullName;
            // Hoses: no XP order (column 9), first in BL order (column 10).
            File.WriteAllLines(Path.Combine(update, BrickPalette.CategoryDefinitionFileName),
                File.ReadAllLines(Path.Combine(s_Data, "data", BrickPalette.CategoryDefinitionFileName))
                    .Select(line => line.StartsWith("Hoses\t") ? "Hoses\tHoses\tHoses\t\t4\t1\t\t4\t1\t\t0" : line));
            var main = InstallPalettes().MainPalette;
            main.CategoriesForBLMode.Reverse();

            main.ReloadCategoryForDefaultSortingIndex();

            Assert.Equal(new[] { "Hoses", "Bricks", "Plates", "Hinges" }, main.CategoriesForBLMode.Select(category => category.BucketName).Take(4));
        }

        /// <summary>
        /// A tile menu's Thumbnail angle opens the start's angle window; a custom X angle typed
        /// in and saved is kept as the part's render rotation (the fields show it on a base of 52.5).
        /// </summary>
        [Fact]
        public void TileMenuThumbnailAngle_SavesTheCustomAngleAsThePartsRenderRotation()
        {
            var tile = Tile(InstallPalettes().MainPalette, "brick2x2.dat");
            Open("parts.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat");
            // The meshes and materials the window's preview is drawn with, as the installers bind them (the materials are the start's placeholders).
            new LDrawModelMeshService(_container.Resolve<IColorLibrary>(), new LDrawModelFlattener());
            var materials = ScriptableObject.CreateInstance<Studio.Presentation.Configuration.BrickMaterialConfiguration>();
            SceneBuilder.FillSerializedFields(materials, new DataFolders(_work, "http://127.0.0.1:9"));
            new Studio.Presentation.Services.BrickMaterialServiceBuildMode(_container.Resolve<IColorLibrary>(), materials, ScriptableObject.CreateInstance<Studio.Application.Preferences.AppearancePreferences>());

            ChooseFromTileMenu(tile, "Thumbnail angle");
            var window = Object.FindObjectOfType<PartsThumbnailAngleSettingWindow>().transform;
            UICamera.Click(window.Find("Panel/Tabs/Custom").gameObject);
            var x = window.Find("Panel/X").GetComponent<UIInput>();
            x.value = "90";
            x.Submit();
            UICamera.Click(window.Find("Panel/Save").gameObject);
            EngineLoop.RunFrame(0.02f);

            Assert.Null(Object.FindObjectOfType<PartsThumbnailAngleSettingWindow>());
            var saved = Path.Combine(_container.Resolve<StudioPath.CachedApplicationDataDirectory>().Path, "customRenderRotationInfo.txt");
            Assert.Equal("brick2x2.dat\t37.5\t0\t0", File.ReadAllText(saved).Trim());
        }

        /// <summary>The palettes (StudioInstaller binds them) and the start's building palette, whose world renders the tiles.</summary>
        private PaletteDataBase InstallPalettes()
        {
            _container.Bind<Preferences>().FromInstance(new Preferences(null, null, null, null, null));
            _container.BindFactory<Bucket, Bucket_Factory>().AsTransient();
            _container.BindFactory<Bucket, BrickPaletteInitializationData, BrickPalette, BrickPalette_Factory>().AsTransient();
            _container.BindInterfacesAndSelfTo<PaletteDataBase>().AsSingle().WithArguments(Path.Combine(_work, "contests"), Path.Combine(_work, "My Collection Parts"));
            MenuHandlerTests.BindNothingForTheOtherServicesOf(_container, typeof(Bucket), typeof(BrickPalette), typeof(PaletteDataBase));
            Resources.AssetSource = (path, type) => SceneBuilder.PrefabAsset(path, type, null);
            EngineScene.BuildUIRoot();
            var uiCamera = new GameObject("Camera_UI");
            uiCamera.AddComponent<Camera>();
            uiCamera.AddComponent<UICamera>();
            BuildModePalette.Build(GameObject.Find("UI Root"));
            var palettes = _container.Resolve<PaletteDataBase>();
            palettes.ActiveBuildingPalette = palettes.GetPalette(palettes.MainPalette.Name);
            return palettes;
        }

        /// <summary>The start's part tile showing that part of the palette, under the palette's grid.</summary>
        private static BrickTexture Tile(BrickPalette palette, string part)
        {
            var tile = Object.Instantiate(Resources.Load<GameObject>("Texture_Collapsable"), GameObject.Find("UI Root").transform).GetComponent<BrickTexture>();
            tile.CurrentPalette = palette;
            tile.BucketItem = palette.Buckets.SelectMany(category => category.AllBucketItemList).First(item => item.ModelFileName == part);
            EngineLoop.RunFrame(0.02f);
            return tile;
        }

        /// <summary>A right click on the tile, then a click on its menu's item.</summary>
        private static void ChooseFromTileMenu(BrickTexture tile, string item)
        {
            UICamera.Click(tile.gameObject, -2);
            EngineLoop.RunFrame(0.02f);
            UICamera.Click(Object.FindObjectOfType<PopUpForBrickTexture>().transform.Find("FlowLayout/" + item).gameObject);
            EngineLoop.RunFrame(0.02f);
        }
    }
}
