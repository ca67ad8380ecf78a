/*
 * Undoable change of an image item's Depth, with the same logic as the color-guide depth action.
 * The stored depths are pushed one step further apart, and undo or redo writes one of them and
 * then calls NotifyComponenetDepthChanged.
 */
using UnityEngine;

public class Change_Ins_PageDesign_ImageItem_DepthAction : Ins_PageDesign_UndoAction
{
    Ins_ImageItemData m_itemData;
    int m_oldDepth;
    int m_newDepth;

    public Change_Ins_PageDesign_ImageItem_DepthAction(Ins_ImageItemData imageData, int oldDepth, int newDepth)
    {
        m_itemData = imageData;
        m_oldDepth = oldDepth;
        m_newDepth = newDepth;

        // With old 4 and new 1, the else branch stores old 5 and new 0. Nothing clamps the values,
        // so old 0 and new 3 stores old -1 and new 4.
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
