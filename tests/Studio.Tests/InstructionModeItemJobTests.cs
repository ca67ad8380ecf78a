using System.Linq;
using Script.InstructionMaker.DataV2;
using Script.LDrawFiles;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>Page design's items on a model of the shipped parts, through the program's BelleMexWrapper as the page view calls it.</summary>
    public partial class ShippedDataTests
    {
        /// <summary>Convert to callout on the submodel's first step makes a callout holding the submodel's two steps.</summary>
        [Fact]
        public void ConvertToCallout_PutsTheSubmodelsStepsInACallout()
        {
            var insData = OpenWithInsData();
            var steps = insData.PageDataList.SelectMany(p => p.SlotDataList).Select(s => s.StepItemData).ToList();
            Assert.Equal(4, steps.Count);

            BelleMexWrapper.Instance.Ins_PageDesign_ConvertSubModelStepsIntoCallOut(steps[1]);

            var callout = Assert.Single(insData.CallOutCollectionData.AllCallOutItemData);
            Assert.Equal(2, callout.GetCalloutSteps().Count);
            Ins_PageDesign_PageCardList.Current = null;
            Ins_PageDesign_PageView.Current = null;
        }

        /// <summary>The size guide made from the parts ticked in its selection dialog lists each part once on its step.</summary>
        [Fact]
        public void SizeGuideOfTheTickedParts_ListsThemOnTheStep()
        {
            var insData = OpenWithInsData();
            var step = insData.PageDataList[0].SlotDataList[0].StepItemData;
            var ticked = step.SerializedStep.LDrawStep.SubParts;
            // As the page view makes it when the dialog closes (AddSizeGuideToSelectingPage).
            var guide = new InstructionMaker.DataV2.SizeGuideItemData(new System.Collections.Generic.List<LDrawPart> { ticked[0], ticked[0] }, insData) { ParentGUID = step.GUID };

            BelleMexWrapper.Instance.Ins_PageDesign_AddContentItem(insData, guide);

            Assert.True(insData.ContentItemCollectionData.TryGetAllContentItemsForParent(step.GUID, out var items));
            Assert.Equal(new[] { "brick2x2.dat" }, Assert.IsType<InstructionMaker.DataV2.SizeGuideItemData>(Assert.Single(items)).Parts.Select(p => p.PartName));
            Ins_PageDesign_PageCardList.Current = null;
            Ins_PageDesign_PageView.Current = null;
        }

        /// <summary>A callout's multiplier is shown, and the multiplier On button of the callout's properties keeps it shown.</summary>
        [Fact]
        public void CalloutMultiplierOnButtonKeepsItShown()
        {
            var insData = OpenWithInsData();
            var steps = insData.PageDataList.SelectMany(p => p.SlotDataList).Select(s => s.StepItemData).ToList();
            BelleMexWrapper.Instance.Ins_PageDesign_ConvertSubModelStepsIntoCallOut(steps[1]);
            var callout = Assert.Single(insData.CallOutCollectionData.AllCallOutItemData);
            var panel = ShowItemProperties(new Ins_PageDesign_CallOutItemMeta(callout)).GetComponentInChildren<Ins_PageDesign_CallOutProperties>();
            Assert.True(callout.IsShowMultiplier);

            EventDelegate.Execute(panel.m_Button_Multiplier_Visiblity_On.onClick);

            Assert.True(callout.IsShowMultiplier);
            Ins_PageDesign_PageCardList.Current = null;
            Ins_PageDesign_PageView.Current = null;
        }

        /// <summary>A colour guide shows its colour names, and the font On button of its properties keeps them shown.</summary>
        [Fact]
        public void ColorGuideFontOnButtonKeepsColourNamesShown()
        {
            var insData = OpenWithInsData();
            var guide = new Ins_ColorGuideItemData();
            insData.PageDataList[0].SlotDataList[0].AddContentData(guide);
            var panel = ShowItemProperties(new Ins_PageDesign_ColorGuideItemMeta(guide)).GetComponentInChildren<Ins_PageDesign_Properties_ColorGuide>();
            Assert.True(guide.IsShowColorName);

            EventDelegate.Execute(panel.m_Button_FontVisibility_On.onClick);

            Assert.True(guide.IsShowColorName);
            Ins_PageDesign_PageCardList.Current = null;
            Ins_PageDesign_PageView.Current = null;
        }

        /// <summary>A step's submodel preview shows its multiplier, and the visibility On button of the preview's properties keeps it shown.</summary>
        [Fact]
        public void SubmodelPreviewMultiplierOnButtonKeepsItShown()
        {
            var insData = OpenWithInsData();
            var step = insData.PageDataList.SelectMany(p => p.SlotDataList).Last().StepItemData;
            var panel = ShowItemProperties(new Ins_PageDesign_StepItemMeta(step), Ins_PageDesign_PageView.SelectingComponentT.SubmodelPreview)
                .GetComponentInChildren<Ins_PageDesign_StepProperties_SubModel_Style>();
            Assert.True(step.IsShowSubmodelPreviewMultiplier);

            EventDelegate.Execute(panel.m_Button_Visiblity_On.onClick);

            Assert.True(step.IsShowSubmodelPreviewMultiplier);
            Ins_PageDesign_PageCardList.Current = null;
            Ins_PageDesign_PageView.Current = null;
        }

        /// <summary>A step shows its step number, and the step number On button of the step's properties keeps it shown.</summary>
        [Fact]
        public void StepNumberOnButtonOfAStepKeepsItShown()
        {
            var insData = OpenWithInsData();
            var step = insData.PageDataList.SelectMany(p => p.SlotDataList).Last().StepItemData;
            var panel = ShowItemProperties(new Ins_PageDesign_StepItemMeta(step), Ins_PageDesign_PageView.SelectingComponentT.StepPrview)
                .GetComponentInChildren<Ins_PageDesign_StepProperties_StepComponent>();
            Assert.True(step.IsShowStepNumber);

            EventDelegate.Execute(panel.m_Button_StepNumberVisible_On.onClick);

            Assert.True(step.IsShowStepNumber);
            Ins_PageDesign_PageCardList.Current = null;
            Ins_PageDesign_PageView.Current = null;
        }

        /// <summary>A part's buffer exchange shows its arrow, and the arrow On button of the buffer exchange's properties keeps it shown.</summary>
        [Fact]
        public void BufferExchangeArrowOnButtonKeepsItShown()
        {
            var insData = OpenWithInsData();
            var step = insData.PageDataList[0].SlotDataList[0].StepItemData;
            // As the step preview makes it for a part clicked in buffer exchange mode (HandleSelectingBufferExchangeItems).
            var exchange = new BufferExchangeItemData(insData, step.SerializedStep.LDrawStep.SubParts[0], step);
            step.AddBufferExchange(exchange);
            Ins_PageDesign_PageView.Current.SelectingBufferExchangeItemDataList.Add(exchange);
            var panel = ShowItemProperties(new Ins_PageDesign_StepItemMeta(step), Ins_PageDesign_PageView.SelectingComponentT.BufferExchange)
                .GetComponentInChildren<Ins_PageDesign_Properties_BufferExchange>();
            Assert.True(exchange.IsShowArrow);

            EventDelegate.Execute(panel.m_Button_ArrowVisible_On.onClick);

            Assert.True(exchange.IsShowArrow);
            Ins_PageDesign_PageCardList.Current = null;
            Ins_PageDesign_PageView.Current = null;
        }

        /// <summary>The properties panel as the start builds it, joined by the program's services, showing the page of the item the page view selects.</summary>
        private GameObject ShowItemProperties(Ins_IPageDesign_ContentItemMeta item, Ins_PageDesign_PageView.SelectingComponentT component = Ins_PageDesign_PageView.SelectingComponentT.None)
        {
            var panel = ShowGlobalStyle();
            Ins_PageDesign_PageView.Current.SetSelectedComponent(item, component);
            EngineLoop.RunFrame(0.02f);
            return panel;
        }

        /// <summary>A model of a brick and a two-step submodel, opened with the editing services and its instruction data made as instruction mode makes it.</summary>
        private Ins_InsData OpenWithInsData()
        {
            // As the program's installers bind them.
            _container.BindInterfacesAndSelfTo<TabbarManager>().AsSingle();
            BindEditing();
            var file = Open("tower.ldr", "0 FILE tower.ldr", "0 Name: tower.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "0 STEP",
                "1 2 0 -24 0 1 0 0 0 1 0 0 0 1 brick2x2.dat",
                "1 15 80 0 0 1 0 0 0 1 0 0 0 1 wing.ldr", "0 STEP", "0 NOFILE",
                "0 FILE wing.ldr", "0 Name: wing.ldr",
                "1 14 0 0 0 1 0 0 0 1 0 0 0 1 plate2x4.dat", "0 STEP",
                "1 14 0 -8 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "0 STEP", "0 NOFILE");
            _container.BindFactory<Ins_InsData, Ins_InsData.Factory>();
            _container.BindFactory<Ins_InsData, ContentItemCollectionData, ContentItemCollectionData.Factory>();
            _container.BindFactory<Ins_InsData, Ins_PageItemData, Ins_PageItemData.Factory>();
            var insData = _container.Resolve<Ins_InsData.Factory>().Create();
            insData.InitWithLDrawFile(file);
            file.SetInsData(insData);
            // Page design's page list and page view, which its undo actions read the selection from.
            var pageDesign = new GameObject("PageDesign");
            pageDesign.SetActive(false);
            Ins_PageDesign_PageCardList.Current = pageDesign.AddComponent<Ins_PageDesign_PageCardList>();
            Ins_PageDesign_PageView.Current = pageDesign.AddComponent<Ins_PageDesign_PageView>();
            return insData;
        }
    }
}
