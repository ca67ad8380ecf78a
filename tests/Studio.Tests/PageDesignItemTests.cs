using System;
using Studio.Start;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Page design's items, made from the prefabs the start builds and laid out by the program's code.</summary>
    [Collection("Engine")]
    public class PageDesignItemTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene(prefabs: true);

        public void Dispose() => _scene.Dispose();

        private static T Make<T>(string prefab, Transform parent) where T : Component
        {
            var item = UnityEngine.Object.Instantiate(InstructionModePageDesign.Prefab(prefab));
            item.transform.SetParent(parent, false);
            return item.GetComponent<T>();
        }

        /// <summary>
        /// A one-slot page's step picture lies over the page's middle, where a click picks the
        /// step's part (the slot, step and picture fill their parents from the bottom-left corner).
        /// </summary>
        [Fact]
        public void AStepPictureOfAOneSlotPageLiesOverThePageMiddle()
        {
            var page = Make<Ins_PageDesign_PageItem>("PageItemPrefab", null);
            page.AdjustPageSize(new Vector2(842f, 595f), new Vector4(40f, 40f, 40f, 40f));
            var slot = Make<Ins_PageDesign_SlotItem>("SlotItemPrefab", page.SlotContainer);
            slot.GetComponent<UIWidget>().SetRect(0f, 0f, page.PageCanvasWidth, page.PageCanvasHeight);
            var step = Make<Ins_PageDesign_StepItem>("StepItemPrefab", slot.m_Container.transform);
            step.GetComponent<UIWidget>().SetRect(0f, 0f, page.PageCanvasWidth, page.PageCanvasHeight);
            var picture = step.m_StepPreview;
            picture.StepItemMeta = new Ins_PageDesign_StepItemMeta(new Ins_StepItemData());

            picture.UpdateSlotSize(page.PageCanvasWidth, page.PageCanvasHeight);

            var centre = picture.GetComponent<UIWidget>().worldCenter;
            Assert.InRange(centre.x, -1f, 1f);
            Assert.InRange(centre.y, -1f, 1f);
        }

        /// <summary>Send to Back puts a step's number behind the step's other parts, and the step's data keeps its depth.</summary>
        [Fact]
        public void SendToBackPutsTheStepNumberBehindTheStepsOtherParts()
        {
            var page = Make<Ins_PageDesign_PageItem>("PageItemPrefab", null);
            var step = Make<Ins_PageDesign_StepItem>("StepItemPrefab", page.SlotContainer);
            step.StepItemMeta = new Ins_PageDesign_StepItemMeta(new Ins_StepItemData());
            var number = step.m_StepNoDepthContoller;
            number.Depth = step.StepItemMeta.CachedStepItemData.StepNumberDepth;
            EngineLoop.RunFrame(0.02f);

            number.HandleDepthControlCmd("Send to Back");

            Assert.Equal(0, step.StepItemMeta.CachedStepItemData.StepNumberDepth);
            Assert.All(step.GetComponentsInChildren<DepthController>(), other => Assert.True(other == number || other.Depth > number.Depth));
        }
    }
}
