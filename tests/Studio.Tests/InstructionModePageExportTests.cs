using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using Studio.Start;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Instruction mode's export of the pages, through the render world and page prefab as the start builds them, on a model of the shipped parts.</summary>
    public partial class ShippedDataTests
    {
        /// <summary>A PNG export into a folder that is gone fails, and leaves the render world's edge thickness and the hidden page as they were.</summary>
        [Fact]
        public void ExportAsPngIntoAMissingFolder_LeavesTheEdgeThicknessAndPageAsBefore()
        {
            var (cardList, extension, pageItem) = OpenForExport();
            var edge = (Studio.Presentation.Rendering.ThickEdgeEffect)typeof(Ins_RenderTextureWorldExtension)
                .GetField("_thickEdgeEffect", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(extension);
            var thickness = edge.LineThickness;
            try
            {
                var pngs = extension.RenderInsPagesAsPngAsync(Path.Combine(_work, "gone"), 1, false, pageItem, cardList.PageItemMetaList.GetRange(0, 1));
                EngineScene.RunFramesUntil(() => pngs.Status != UniTaskStatus.Pending);

                Assert.Throws<DirectoryNotFoundException>(() => pngs.GetAwaiter().GetResult());
                Assert.Equal(thickness, edge.LineThickness);
                Assert.False(pageItem.gameObject.activeSelf);
            }
            finally
            {
                Ins_PageDesign_PageCardList.Current = null;
                Ins_PageDesign_PageView.Current = null;
            }
        }

        /// <summary>All pages exported as PDF give a PDF page each at the page setup's paper size; pages 2-3 as PNG give a file each, named by page and scale.</summary>
        [Fact]
        public void ExportAsPdfWritesAPageEachAndAsPngAFileForEachPageOfTheRange()
        {
            var (cardList, extension, pageItem) = OpenForExport();
            var pdf = Path.Combine(_work, "tower.pdf");
            try
            {
                var export = extension.RenderInsPagesAsPdfAsync(pdf, 1, pageItem, cardList.PageItemMetaList);
                EngineScene.RunFramesUntil(() => export.Status != UniTaskStatus.Pending);
                export.GetAwaiter().GetResult();

                var text = File.ReadAllText(pdf);
                Assert.Contains("/Count 4 ", text);
                // The page setup's paper, A4 landscape, in points.
                Assert.Equal(4, Regex.Matches(text, @"/MediaBox \[0 0 842 595\]").Count);

                // Pages 2-3 at 1x (drawn at twice the paper size): a PNG each, named by its page and scale.
                var folder = Directory.CreateDirectory(Path.Combine(_work, "png")).FullName;
                var pngs = extension.RenderInsPagesAsPngAsync(folder, 1, false, pageItem, cardList.PageItemMetaList.GetRange(1, 2));
                EngineScene.RunFramesUntil(() => pngs.Status != UniTaskStatus.Pending);
                pngs.GetAwaiter().GetResult();

                Assert.Equal(new[] { "2_1x.png", "3_1x.png" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name));
                Assert.Equal(842 * 2, BinaryPrimitives.ReadInt32BigEndian(File.ReadAllBytes(Path.Combine(folder, "2_1x.png")).AsSpan(16)));
            }
            finally
            {
                Ins_PageDesign_PageCardList.Current = null;
                Ins_PageDesign_PageView.Current = null;
            }
        }

        /// <summary>A page drawn for export shows the arrow of a buffer exchange turned on in a step of its callout.</summary>
        [Fact]
        public void AnExportedPageShowsTheArrowOfABufferExchangeInItsCallout()
        {
            var (cardList, _, pageItem) = OpenForExport();
            try
            {
                var insData = Ins_InsData.Current;
                var steps = insData.PageDataList.SelectMany(p => p.SlotDataList).Select(s => s.StepItemData).ToList();
                BelleMexWrapper.Instance.Ins_PageDesign_ConvertSubModelStepsIntoCallOut(steps[1]);
                var callout = Assert.Single(insData.CallOutCollectionData.AllCallOutItemData);
                var calloutStep = callout.GetCalloutStepDataList()[0].StepItemData;
                // As the callout step's preview makes it for a part clicked in buffer exchange mode, then turned on.
                var exchange = new BufferExchangeItemData(insData, calloutStep.SerializedStep.LDrawStep.SubParts[0], calloutStep);
                calloutStep.AddBufferExchange(exchange);
                exchange.IsActivated = true;
                cardList.UpdatePageMetaList(true);

                pageItem.ItemMeta = cardList.PageItemMetaList.First(page => page.PageItemData.SlotDataList.Any(slot => slot.StepItemData?.GetCallouts().Contains(callout) == true));
                pageItem.ForceToDraw();

                var arrow = Assert.Single(pageItem.GetComponentsInChildren<Ins_PageDesign_ArrowItem>(true));
                Assert.Same(exchange.ArrowItemData, arrow.ItemMeta.ItemData);
            }
            finally
            {
                Ins_PageDesign_PageCardList.Current = null;
                Ins_PageDesign_PageView.Current = null;
            }
        }

        /// <summary>
        /// The model with its instruction data, page design's page list injected as its scene's context does, the
        /// render world as the start builds it, and the hidden page the export renders on.
        /// </summary>
        private (Ins_PageDesign_PageCardList, Ins_RenderTextureWorldExtension, Ins_PageDesign_PageItem) OpenForExport()
        {
            OpenWithInsData();
            EngineScene.BuildUIRoot();
            Resources.AssetSource = (path, type) => SceneBuilder.PrefabAsset(path, type, null);
            // No tooltips here: the installer binds its own only when none is bound.
            _container.Bind<Studio.Presentation.Services.ITooltipService>().FromInstance(null);
            Studio.Startup.StaticInstallers.InstructionMakerInstaller.Install(_container);
            // Page design's page list, injected as its scene's context does, lists the pages.
            var cardList = Ins_PageDesign_PageCardList.Current;
            MenuHandlerTests.BindNothingForTheOtherServicesOf(_container, typeof(Ins_PageDesign_PageCardList), typeof(Ins_RenderTextureWorldExtension),
                typeof(Ins_PageDesign_PageItem), typeof(Ins_PageDesign_SlotItem), typeof(Ins_PageDesign_StepItem));
            _container.Inject(cardList);
            cardList.UpdatePageMetaList(true);
            // The render world as the start builds it (InstructionModeScene.BuildUI).
            var world = new GameObject("RenderTextureWorld");
            var extension = world.AddComponent<Ins_RenderTextureWorldExtension>();
            SceneBuilder.Set(extension, "_cameraForInstruction", new GameObject("CameraForInstruction").AddComponent<Camera>());
            SceneBuilder.FillSerializedFields(extension, new DataFolders(_work, "http://127.0.0.1:9"));
            _container.Inject(extension);
            EngineLoop.RunFrame(0.02f);
            // The hidden page the page design toolbar renders the export on (Ins_PageDesign_ToolBar.CreateExportPageItem).
            var pageItem = _container.Resolve<Ins_PageDesign_PageItem_Factory>().Create(InstructionModePageDesign.Prefab("PageItemForRenderPrefab"));
            pageItem.IsForRendering = true;
            pageItem.Start();
            pageItem.gameObject.SetActive(false);
            return (cardList, extension, pageItem);
        }
    }
}
