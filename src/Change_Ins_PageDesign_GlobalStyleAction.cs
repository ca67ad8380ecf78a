/*
 * Undoable swap of the entire style object on Ins_InsData.Current. Both style objects are kept by
 * reference, and neither undo nor redo calls ApplyCurrentSelectingItemMeta.
 */
using PriviNex.Studio.Common.Runtime;
using UnityEngine;

public class Change_Ins_PageDesign_GlobalStyleAction : Ins_PageDesign_UndoAction
{
    private Ins_StyleData m_oldStyleData;
    private Ins_StyleData m_newStyleData;

    public Change_Ins_PageDesign_GlobalStyleAction(Ins_StyleData styleData, Ins_StyleData newStyleData)
    {
        m_oldStyleData = styleData;
        m_newStyleData = newStyleData;
    }

    public override void undo()
    {
        // This targets whichever data is Current when undo runs, not the data that was current at
        // construction.
        Ins_InsData.Current.StyleData = m_oldStyleData;
    }

    public override void redo()
    {
        Ins_InsData.Current.StyleData = m_newStyleData;
    }
}
