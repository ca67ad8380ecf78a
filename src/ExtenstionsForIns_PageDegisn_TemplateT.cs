/*
 * Maps a page layout template to the number of content slots it gives a page. Fixed grids return
 * rows times columns, and a custom template asks the instruction maker preferences for the stored
 * layout's slot rectangle count.
 */
using UnityEngine;
using UnityEngine.UI;


public static class ExtenstionsForIns_PageDegisn_TemplateT
{
    public static int NumSubItems(this Ins_PageDesign_TemplateT template, string customLayoutId = null)
    {
        switch (template)
        {
            case Ins_PageDesign_TemplateT.Empty:
                return 0;
            case Ins_PageDesign_TemplateT.OneByTwo:
            case Ins_PageDesign_TemplateT.TwoByOne:
                return 2;
            case Ins_PageDesign_TemplateT.OneByThree:
            case Ins_PageDesign_TemplateT.ThreeByOne:
                return 3;
            case Ins_PageDesign_TemplateT.TwoByTwo:
            case Ins_PageDesign_TemplateT.TwoByTwo_Col:
                return 4;
            case Ins_PageDesign_TemplateT.TwoByThree:
            case Ins_PageDesign_TemplateT.ThreeByTwo:
                return 6;
            case Ins_PageDesign_TemplateT.Custom:
                // With no layout id, or a layout that preferences do not hold, a custom template
                // falls back to a single slot.
                if (customLayoutId == null) return 1;
                return Preferences.Instance.InstructionMakerPref.GetCustomLayoutData(customLayoutId)?.slotRectList.Count ?? 1;
            // Any template not named above counts as a single slot.
            default:
                return 1;
        }
    }
}
