using System.Linq;
using Studio.Start;
using UndoRedo;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>Page design's styles on a model of the shipped parts, through the program's BelleMexWrapper as the properties panels call it.</summary>
    public partial class ShippedDataTests
    {
        /// <summary>The global style's new-part highlight is on, and its On button keeps it on.</summary>
        [Fact]
        public void NewPartHighlightOnButtonKeepsHighlightingOn()
        {
            var insData = OpenWithInsData();
            var panel = ShowGlobalStyle().GetComponentInChildren<InsPageDesignPropertyNewPartHighlight>();
            Assert.True(insData.StyleData.IsHighlightNewPart);

            EventDelegate.Execute(panel.m_Button_Visible_On.onClick);

            Assert.True(insData.StyleData.IsHighlightNewPart);
            Ins_PageDesign_PageCardList.Current = null;
            Ins_PageDesign_PageView.Current = null;
        }

        /// <summary>The global style's submodel preview multiplier is shown, and its On button keeps it shown.</summary>
        [Fact]
        public void SubmodelPreviewMultiplierOnButtonOfTheGlobalStyleKeepsItShown()
        {
            var insData = OpenWithInsData();
            var panel = ShowGlobalStyle().GetComponentInChildren<InsPageDesignPropertySubmodelPreview>();
            Assert.True(insData.StyleData.IsVisibleSubmodelPreviewMultiplier);

            EventDelegate.Execute(panel.m_Button_Visiblity_On.onClick);

            Assert.True(insData.StyleData.IsVisibleSubmodelPreviewMultiplier);
            Ins_PageDesign_PageCardList.Current = null;
            Ins_PageDesign_PageView.Current = null;
        }

        /// <summary>The global page border thickness, shown as "8px", edited to "5px" in its field, is committed as 5 when the field loses focus.</summary>
        [Fact]
        public void PageBorderThicknessTypedBeforeItsPxSuffixIsCommitted()
        {
            var insData = OpenWithInsData();
            var input = ShowGlobalStyle().GetComponentInChildren<InsPageDesignPropertyPage>().m_Input_Colors_Border;
            Assert.Equal("8px", input.value);

            input.isSelected = true;
            input.value = "5px";
            input.isSelected = false;

            Assert.Equal(5, insData.StyleData.PageBorderThickness);
            Ins_PageDesign_PageCardList.Current = null;
            Ins_PageDesign_PageView.Current = null;
        }

        /// <summary>The global parts-list font size, its field cleared and 17 typed, previews 17 while typing and is committed as 17 when the field loses focus.</summary>
        [Fact]
        public void PartsListFontSizeTypedIntoItsClearedFieldIsCommitted()
        {
            var insData = OpenWithInsData();
            var input = ShowGlobalStyle().GetComponentInChildren<InsPageDesignPropertyPartList>().m_Input_Size;

            input.isSelected = true;
            input.value = "";
            input.value = "17";
            Assert.Equal(17, insData.StyleData.PartsListFontSize);
            input.isSelected = false;

            Assert.Equal(17, insData.StyleData.PartsListFontSize);
            Ins_PageDesign_PageCardList.Current = null;
            Ins_PageDesign_PageView.Current = null;
        }

        /// <summary>The global callout step-number size typed in its field, undone and redone, is the typed size again, and the multiplier keeps its own size.</summary>
        [Fact]
        public void CalloutStepNumberSizeOfTheGlobalStyle_IsRedoneWithoutTakingTheMultiplierSize()
        {
            var insData = OpenWithInsData();
            var style = insData.StyleData;
            var input = ShowGlobalStyle().GetComponentInChildren<InsPageDesignPropertyCallOut>().m_Input_Size;
            var multiplierSize = style.CallOutMultiplierFontSize;

            input.isSelected = true;
            input.value = (multiplierSize + 12).ToString();
            input.isSelected = false;
            var undo = _container.Resolve<IUndoRedoService>();
            undo.Undo();
            undo.Redo();

            Assert.Equal(multiplierSize + 12, style.CallOutFontSize);
            Assert.Equal(multiplierSize, style.CallOutMultiplierFontSize);
            Ins_PageDesign_PageCardList.Current = null;
            Ins_PageDesign_PageView.Current = null;
        }

        /// <summary>The model's style, under a name no stored custom style has, edited and saved with the Save button, is stored under that name.</summary>
        [Fact]
        public void EditedStyleOfANewName_IsSavedByTheSaveButton()
        {
            var insData = OpenWithInsData();
            var pref = new Preferences(null, null, null, null, null).InstructionMakerPref;
            insData.StyleData.Name = "Brochure";
            var panel = ShowGlobalStyle();
            var input = panel.GetComponentInChildren<InsPageDesignPropertyPage>().m_Input_Colors_Border;
            input.isSelected = true;
            input.value = "5px";
            input.isSelected = false;
            var save = panel.GetComponentInChildren<InsPageDesignProperty>().m_Button_StyleSave;
            Assert.True(save.isEnabled);

            EventDelegate.Execute(save.onClick);

            Assert.NotNull(pref.GetCustomStyleId("Brochure"));
            pref.RemoveCustomStyle(pref.GetCustomStyleId("Brochure"));
            Ins_PageDesign_PageCardList.Current = null;
            Ins_PageDesign_PageView.Current = null;
        }

        /// <summary>A step's own parts-list border made the global one (its Update Global button), then undone, stays the step's own.</summary>
        [Fact]
        public void PartsListStyleOfAStepMadeGlobal_IsUndoneWithTheStepKeepingItsOwnLook()
        {
            var insData = OpenWithInsData();
            var style = insData.StyleData;
            var step = insData.PageDataList.SelectMany(p => p.SlotDataList).First().StepItemData;
            var thickness = style.PartsListBorderThickness;
            step.IsPartsListUseGlobalStyle = false;
            step.PartsListBorderThickness = thickness + 3;

            // As the step's Update Global button calls it (Ins_PageDesign_Properties_PartsList).
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(style, step, true, step.IsPartsListUseBackground, step.PartsListBgColor,
                step.IsPartsListUseBorder, step.PartsListBorderColor, step.PartsListBorderThickness, step.PartsListBorderRadius, step.PartsListPartScale,
                step.PartsListFontFamily, step.PartsListFontStyle, step.PartsListFontSize, step.PartsListFontColor, step.PartsListFontOffsetInMili,
                step.PartsListPaddingInMili, step.PartsListSpacingInMili, step.PaddingUnit, true);
            _container.Resolve<IUndoRedoService>().Undo();

            Assert.Equal(thickness, style.PartsListBorderThickness);
            Assert.False(step.IsPartsListUseGlobalStyle);
            Assert.Equal(thickness + 3, step.PartsListBorderThickness);
            Ins_PageDesign_PageCardList.Current = null;
            Ins_PageDesign_PageView.Current = null;
        }

        /// <summary>Page design's properties panel as the start builds it, joined by the program's services, with its global style tab shown.</summary>
        private GameObject ShowGlobalStyle()
        {
            // The drop-downs' lists, as the instruction maker's installer binds their factory.
            _container.BindFactory<GameObject, SBPopUpList, SBPopUpList_Factory>().FromFactory<PrefabFactory<SBPopUpList>>();
            _container.BindInterfacesTo<InstructionMaker.PageDesign.Ins_PageDesign_ImageLibrary>().AsSingle();
            var panel = new GameObject("PageDesignPanel");
            panel.SetActive(false);
            var properties = InstructionModeProperties.Build(panel);
            _container.InjectGameObject(panel);
            panel.SetActive(true);
            EngineLoop.RunFrame(0.02f);
            // The panel's Style tab, clicked.
            EventDelegate.Execute(properties.TabControl.m_tabButtonList[1].onClick);
            EngineLoop.RunFrame(0.02f);
            return panel;
        }

        /// <summary>A step's own step-number size and the global one, as the properties panels set them; undo takes both back.</summary>
        [Fact]
        public void StepNumberSizeOfAStepAndOfTheGlobalStyle_IsUndone()
        {
            var insData = OpenWithInsData();
            var steps = insData.PageDataList.SelectMany(p => p.SlotDataList).Select(s => s.StepItemData).ToList();
            var style = insData.StyleData;
            var size = style.StepNumberFontSize;
            var step = steps[0];

            // As the step's Size input commits on deselect (Ins_PageDesign_properties_StepNumber).
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepNumber(step, false, step.StepNumberFontFamily, step.StepNumberFontStyle,
                size + 10, step.StepNumberFontColor, step.StepNumberPaddingInMili, step.PaddingUnit, true);
            // As the global style's Size list sets it (InsPageDesignPropertyStepNumber).
            BelleMexWrapper.Instance.Ins_PageDesign_Style_StepNumber(style, null, style.IsVisibleStepNumber, style.StepNumberFontFamily,
                style.StepNumberFontStyle, size + 2, style.StepNumberFontColor, style.StepNumberPaddingInMili, style.PaddingUnit, true);

            Assert.Equal(new[] { size + 10, size + 2, size + 2, size + 2 }, steps.Select(s => s.StepNumberFontSize));
            var undo = _container.Resolve<IUndoRedoService>();
            undo.Undo();
            undo.Undo();
            Assert.All(steps, s => Assert.Equal(size, s.StepNumberFontSize));
            Assert.True(step.IsStepNumberUseGlobalStyle);
            Ins_PageDesign_PageCardList.Current = null;
            Ins_PageDesign_PageView.Current = null;
        }
    }
}
