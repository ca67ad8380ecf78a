using System.Linq;
using Studio.Start;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>Page design's bill of materials on a model of the shipped parts, laid out by the program's BOMManager.</summary>
    public partial class ShippedDataTests
    {
        /// <summary>A bill of materials on a page lists the model's parts, the submodel's taken apart, with their counts.</summary>
        [Fact]
        public void BillOfMaterials_ListsTheModelsPartsWithCounts()
        {
            // As the program's installers bind them; the material assets are the start's placeholders.
            _container.BindInterfacesAndSelfTo<Ins_FontManager>().AsSingle();
            _container.BindInterfacesTo<Script.Services.WantedLists.PartOutService>().AsSingle();
            _container.BindInterfacesAndSelfTo<BOMManager>().AsSingle();
            var folders = new DataFolders(_work, "http://127.0.0.1:9");
            var appearance = ScriptableObject.CreateInstance<Studio.Application.Preferences.AppearancePreferences>();
            SceneBuilder.FillSerializedFields(appearance, folders);
            _container.Bind<Studio.Application.Preferences.IAppearancePreferences>().FromInstance(appearance);
            var materials = ScriptableObject.CreateInstance<Studio.Presentation.Configuration.BrickMaterialConfiguration>();
            SceneBuilder.FillSerializedFields(materials, folders);
            _container.BindInterfacesTo<Studio.Presentation.Configuration.BrickMaterialConfiguration>().FromInstance(materials);
            _container.BindInterfacesTo<Studio.Application.Services.InstructionMaker.InstructionModeStateService>().AsSingle();
            _container.BindInterfacesTo<Studio.Presentation.Services.BrickMaterialServiceInstructionMode>().AsSingle();
            _container.BindInterfacesTo<Services.LDraw.LDrawModelMeshService>().AsSingle();
            _container.BindInterfacesTo<Services.LDraw.LDrawModelFlattener>().AsSingle();
            var insData = OpenWithInsData();
            // As the scene's context initializes them: the fonts installed, the model's parts counted.
            _container.Resolve<Ins_FontManager>().Initialize();
            var bom = _container.Resolve<BOMManager>();
            bom.Initialize();
            // The world the parts' pictures are drawn in, whose sizes lay the list out, as the start builds it.
            Resources.AssetSource = (path, type) => SceneBuilder.PrefabAsset(path, type, null);
            var world = new GameObject("RenderTextureWorld");
            world.SetActive(false);
            var camera = new GameObject("Camera").AddComponent<Camera>();
            camera.transform.SetParent(world.transform, false);
            SceneBuilder.Set(world.AddComponent<RenderTextureWorld>(), "_camera", camera);
            _container.InjectGameObject(world);
            world.SetActive(true);
            EngineLoop.RunFrame(0.02f);
            // As the page view adds it (AddBOMToSelectingPage) and its item lays it out over the page.
            var itemData = new Ins_BOMItemData { ID = bom.GenerateID, ContentRect = new Rect(0, 0, insData.DocumentWidth, insData.DocumentHeight) };
            bom.Register(itemData);

            var parts = bom.GetPartsList(itemData);

            // The submodel's plate and brick are counted, the submodel itself is not.
            Assert.Equal(new[] { "brick2x2.dat 3", "plate2x4.dat 1" },
                parts.GroupBy(p => p.Part.PartName).Select(g => g.Key + " " + g.Sum(p => p.Quantity)).OrderBy(s => s));
            Ins_PageDesign_PageCardList.Current = null;
            Ins_PageDesign_PageView.Current = null;
        }
    }
}
