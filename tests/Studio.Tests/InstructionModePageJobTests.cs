using System;
using System.Collections.Generic;
using System.Linq;
using Script.LDrawFiles;
using Studio.Application.Configuration;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Start;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Instruction mode's entry, exit and page jobs, on the program's menu handlers, services and the start's prefabs.</summary>
    [Collection("Engine")]
    public partial class InstructionModePageJobTests : IDisposable
    {
        private static readonly string[] Tower =
        {
            "0 FILE tower.ldr", "0 Name: tower.ldr",
            "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "0 STEP",
            "1 1 0 -24 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "0 STEP", "0 NOFILE",
        };

        private readonly EngineScene _scene = new EngineScene(build: EngineScene.BuildUIRoot, prefabs: true, preferences: true);
        private int _loadedScene = -1;
        private RenderManager _renderManager;

        public void Dispose()
        {
            _renderManager?.Dispose();
            _scene.Dispose();
            Ins_GameWorldForStepEditor.Current = null;
            Ins_GameWorldForRenderStepPreview.Current = null;
            Ins_PageDesign_PageCardList.Current = null;
            Ins_PageDesign_PageView.Current = null;
        }

        /// <summary>Instruction Maker, confirmed with Okay, asks the scene loading service for instruction mode.</summary>
        [Fact]
        public void InstructionMakerOkayLoadsInstructionMode()
        {
            _scene.Container.BindInterfacesTo<SceneLoadingService>().AsSingle();
            OpenModelWithScenes();

            MenuHandler.Current.HandleInstMaker();
            EngineLoop.RunFrame(0.02f);
            UICamera.Click(SceneBuilder.FindByPath("UI Root/PanelForOverlay/SwitchingInstructionModeDialog(Clone)/Okay"));
            EngineLoop.RunFrame(0.02f);

            Assert.Equal(SceneLoadingService.InstructionModeSceneIndex, _loadedScene);
        }

        /// <summary>Exit in instruction mode drops its worlds and goes back to build mode.</summary>
        [Fact]
        public void ExitInstructionMakerLoadsBuildMode()
        {
            OpenModelWithScenes();
            Ins_GameWorldForStepEditor.Current = Inactive<Ins_GameWorldForStepEditor>();
            Ins_GameWorldForRenderStepPreview.Current = Inactive<Ins_GameWorldForRenderStepPreview>();
            MenuHandlerTests.BindNothingForTheOtherServicesOf(_scene.Container, typeof(Ins_MenuHandler));
            var handler = _scene.Container.InstantiateComponentOnNewGameObject<Ins_MenuHandler>("Ins_MenuHandler");

            handler.HandleExitInstMaker();
            EngineLoop.RunFrame(0.02f);

            Assert.Equal(SceneLoadingService.BuildModeSceneIndex, _loadedScene);
        }

        /// <summary>The 1x2 template applied to the following pages puts two steps on each page.</summary>
        [Fact]
        public void TemplateAppliedToFollowingPagesPutsTwoStepsOnAPage()
        {
            var insData = OpenModelWithPages();
            Assert.All(insData.PageDataList, page => Assert.Single(page.SlotDataList));

            _scene.Container.Resolve<BelleMexWrapper>().Ins_PageDesign_PageItem_ApplyTemplateToFollowing(insData.PageDataList[0],
                Ins_PageDesign_TemplateT.OneByTwo, null, Color.white);

            Assert.Equal(new[] { 2, 2 }, insData.PageDataList.Select(page => page.SlotDataList.Count));
        }

        /// <summary>
        /// A page's background picture that is upright, but less so than the page (500x600 on a 600x800 page), covers the
        /// whole page when shown with Fill and lies inside it when shown with Fit.
        /// </summary>
        [Fact]
        public void BackgroundPictureFilledCoversThePageAndFittedLiesInsideIt()
        {
            var insData = OpenModelWithPages();
            var page = UnityEngine.Object.Instantiate(InstructionModePageDesign.Prefab("PageItemPrefab")).GetComponent<Ins_PageDesign_PageItem>();
            page.AdjustPageSize(new Vector2(600f, 800f), new Vector4(40f, 40f, 40f, 40f));
            var data = insData.PageDataList[0];
            data.IsPageUseBgColor = true;
            data.PageBgImageData = new Texture2D(500, 600).EncodeToPNG();
            page.ItemMeta = new Ins_PageDesign_PageItemMeta(data);
            var picture = page.GetComponentsInChildren<UITexture>(true).Single(texture => texture.name == "BackgroundTexture");

            data.PageBgImageDisplayType = Ins_ImageDisplayT.Fill;
            page.UpdateBgImage();
            Assert.True(picture.width * picture.transform.localScale.x >= 599.9f && picture.height * picture.transform.localScale.y >= 799.9f,
                $"filled {picture.width * picture.transform.localScale.x} x {picture.height * picture.transform.localScale.y}");

            data.PageBgImageDisplayType = Ins_ImageDisplayT.Fit;
            page.UpdateBgImage();
            Assert.True(picture.width * picture.transform.localScale.x <= 600.1f && picture.height * picture.transform.localScale.y <= 800.1f,
                $"fitted {picture.width * picture.transform.localScale.x} x {picture.height * picture.transform.localScale.y}");
        }

        /// <summary>An empty page added after the first, locked, then deleted as the page card list's trash deletes it.</summary>
        [Fact]
        public void EmptyPageAddedLockedAndDeleted()
        {
            var insData = OpenModelWithPages();
            var wrapper = _scene.Container.Resolve<BelleMexWrapper>();

            var page = wrapper.Ins_PageDesign_AddEmptyPage(1);
            wrapper.Ins_PageDesign_PageItem_ChangeLock(new List<Ins_PageItemData> { page }, true);
            Assert.Same(page, insData.PageDataList[1]);
            Assert.True(page.IsLocked);
            Assert.Null(Assert.Single(page.SlotDataList).StepItemData);

            _scene.Container.Resolve<UndoRedo.IActionTrackingService>().AddAction(new Ins_PageDesign_DeletePagesAction(insData, new List<Ins_PageItemData> { page }, 1));
            insData.RemovePage(page);

            Assert.DoesNotContain(page, insData.PageDataList);
            Assert.Equal(3, insData.PageDataList.Count);
        }

        /// <summary>
        /// All pages selected in the page card list and deleted as its trash deletes them (confirmed), then undone: the
        /// delete leaves no page selected, and the undo lists the pages again.
        /// </summary>
        [Fact]
        public void AllPagesDeletedThenUndone_ListsThePagesAgain()
        {
            var insData = OpenModelWithPages();
            var container = _scene.Container;
            // The page card list as the start builds it, in page design's panel (not started: its frames draw nothing here).
            var pageDesign = new GameObject("PageDesign");
            pageDesign.SetActive(false);
            var cardList = InstructionModePageDesign.Panel<Ins_PageDesign_PageCardList>(pageDesign, "PageCardList", 300, 900);
            Ins_PageDesign_PageCardList.Current = cardList;
            MenuHandlerTests.BindNothingForTheOtherServicesOf(container, typeof(Ins_PageDesign_PageCardList));
            container.Inject(cardList);
            cardList.UpdatePageMetaList(true);
            cardList.UpdatePageCardMetaList();
            var cards = cardList.m_pageCardMetaList;
            cardList.HandleOnClick(cards[0]);
            cardList.HandleOnClickWithShift(cards[cards.Count - 1]);

            cardList.DeleteSelectingPages();
            EngineLoop.RunFrame(0.02f);
            UICamera.Click(SceneBuilder.FindByPath("UI Root/PanelForOverlay/YesNoWindow(Clone)/Panel/Yes"));

            Assert.Empty(cardList.m_pageCardMetaList);
            Assert.Empty(cardList.SelectedPageCardMetaList);
            container.Resolve<UndoRedo.IUndoRedoService>().Undo();
            Assert.NotEmpty(cardList.m_pageCardMetaList);
            Assert.Equal(insData.PageDataList, cardList.m_pageCardMetaList.Select(card => card.PageItemMeta.PageItemData));
        }

        /// <summary>A model of three steps in build mode's services, with instruction pages made as page design makes them (a page a step), beside the page list and view the undo actions read.</summary>
        private Ins_InsData OpenModelWithPages()
        {
            var container = _scene.Container;
            // As the program's installers bind them.
            container.BindInterfacesTo<InstructionMaker.StepItemDataService>().AsSingle();
            container.BindFactory<Ins_InsData, Ins_InsData.Factory>();
            container.BindFactory<Ins_InsData, Script.InstructionMaker.DataV2.ContentItemCollectionData, Script.InstructionMaker.DataV2.ContentItemCollectionData.Factory>();
            container.BindFactory<Ins_InsData, Ins_PageItemData, Ins_PageItemData.Factory>();
            // Steps with no parts: the parts' shapes are the shipped data's (ShippedDataTests).
            var file = _scene.OpenModel("steps.ldr", "0 FILE steps.ldr", "0 Name: steps.ldr", "0 STEP", "0 STEP", "0 STEP", "0 NOFILE");
            Ins_PageDesign_PageCardList.Current = Inactive<Ins_PageDesign_PageCardList>();
            Ins_PageDesign_PageView.Current = Inactive<Ins_PageDesign_PageView>();
            var insData = container.Resolve<Ins_InsData.Factory>().Create();
            for (var i = 0; i < 3; i++)
            {
                // A page a step, as Ins_InsData.InitWithLDrawFile makes them.
                var page = container.Resolve<Ins_PageItemData.Factory>().Create(insData);
                page.Initialize(new Ins_SlotItemData(new Ins_StepItemData(insData)));
                insData.InsertPage(i, page);
            }
            file.SetInsData(insData);
            return insData;
        }

        /// <summary>Opens the tower in build mode's services, with the render queue and scenes 1 and 2 registered to note their load.</summary>
        private void OpenModelWithScenes()
        {
            EngineLoop.RegisterScene(1, "BuildMode", () => _loadedScene = 1);
            EngineLoop.RegisterScene(2, "InstructionMode", () => _loadedScene = 2);
            _scene.Container.Bind<Preferences>().FromInstance(new Preferences(null, null, null, null, null));
            _scene.OpenModel("tower.ldr", Tower);
            var folder = _scene.Folder;
            var pov = new PovRayApplicationPaths();
            SceneBuilder.FillSerializedFields(pov, new DataFolders(folder, "http://127.0.0.1:9"));
            _renderManager = new RenderManager(folder, folder, null, null, new StudioPath.PhotorealisticRendererDirectory(folder),
                new StudioPath.PhotorealisticRendererBinary(folder), new StudioPath.CustomColorSettings(folder), pov,
                null, null, null, null, null);
        }

        private static T Inactive<T>() where T : MonoBehaviour
        {
            var gameObject = new GameObject(typeof(T).Name);
            gameObject.SetActive(false);
            return gameObject.AddComponent<T>();
        }
    }
}
