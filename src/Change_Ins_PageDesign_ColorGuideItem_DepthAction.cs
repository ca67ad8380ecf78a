/*
 * Undoable change of a color-guide item's Depth. The constructor pushes the two stored depths one
 * step further apart, and undo or redo writes one of them and then calls
 * NotifyComponenetDepthChanged.
 */
using UnityEngine;

public class Change_Ins_PageDesign_ColorGuideItem_DepthAction : Ins_PageDesign_UndoAction
{
    Ins_ColorGuideItemData m_itemData;
    int m_oldDepth;
    int m_newDepth;

    public Change_Ins_PageDesign_ColorGuideItem_DepthAction(Ins_ColorGuideItemData itemData, int oldDepth, int newDepth)
    {
        m_itemData = itemData;
        m_oldDepth = oldDepth;
        m_newDepth = newDepth;

        // With old 2 and new 5, it stores old 1 and new 6. With old 5 and new 2, it stores old 6
        // and new 1. Equal depths take the else branch, so 3 and 3 become old 4 and new 2.
        if (m_newDepth > m_oldDepth)
        {
            m_newDepth++;
            m_oldDepth--;
        }
        else
        {
            m_newDepth--;
            m_oldDepth++;
        }
    }

    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();
        m_itemData.Depth = m_oldDepth;
        m_itemData.NotifyComponenetDepthChanged();
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        m_itemData.Depth = m_newDepth;
        m_itemData.NotifyComponenetDepthChanged();
    }
}
