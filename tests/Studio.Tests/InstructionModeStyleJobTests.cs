using System.Linq;
using UndoRedo;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Page design's styles on a model of the shipped parts, through the program's BelleMexWrapper as the properties panels call it.</summary>
    public partial class ShippedDataTests
    {
        /// <summary>IM12: a step's own step-number size and the global one, as the properties panels set them; undo takes both back.</summary>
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
