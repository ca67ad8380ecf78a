using System.Linq;
using Script.InstructionMaker.DataV2;
using Script.Supports;
using Studio.Start;
using Studio.Startup.StaticInstallers;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    public partial class InstructionModePageJobTests
    {
        /// <summary>A text item added to a step, copied and pasted by instruction mode's copy service, leaves two text items on the step, the pasted one offset.</summary>
        [Fact]
        public void TextItemCopiedAndPasted_LeavesTwoTextItemsOnTheStep()
        {
            var insData = OpenModelWithPages();
            var container = _scene.Container;
            // Scene 2's installer binds its own copy service in place of build mode's.
            container.Unbind<ICopyNPasteService>();
            InstructionMakerInstaller.Install(container);
            container.Rebind<Preferences>().FromInstance(Preferences.Instance ?? new Preferences(null, null, null, null, null));
            MenuHandlerTests.BindNothingForTheOtherServicesOf(container, typeof(Ins_PageDesign_PageView));
            // The page view as the start builds it, started by the first frame and showing the first page.
            var pageDesign = new GameObject("PageDesign");
            pageDesign.SetActive(false);
            var view = InstructionModePageDesign.Panel<Ins_PageDesign_PageView>(pageDesign, "PageView", 1200, 900);
            container.InjectGameObject(pageDesign);
            pageDesign.SetActive(true);
            EngineLoop.RunFrame(0.02f);
            view.CurrentPageMeta = new Ins_PageDesign_PageItemMeta(insData.PageDataList[0]);
            EngineLoop.RunFrame(0.02f);

            // As the floating menu's Text adds it (selected), then Copy and Paste.
            view.AddTextItem();
            var service = container.Resolve<ICopyNPasteService>();
            service.Copy();
            service.Paste();

            Assert.True(insData.ContentItemCollectionData.TryGetAllContentItemsForParent(insData.PageDataList[0].SlotDataList[0].StepItemData.GUID, out var items));
            var texts = items.OfType<Ins_TextItemData>().Distinct().ToList();
            Assert.Equal(2, texts.Count);
            Assert.Equal(texts[0].ContentRect.position + new Vector2(0.01f, -0.01f), texts[1].ContentRect.position);
        }
    }
}
