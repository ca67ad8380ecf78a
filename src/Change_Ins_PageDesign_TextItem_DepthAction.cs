/*
 * Records a change of a text item's depth. It stores both depths shifted one step further apart
 * and notifies the item after each assignment.
 */
using UnityEngine;

public class Change_Ins_PageDesign_TextItem_DepthAction : Ins_PageDesign_UndoAction
{
    private readonly Ins_TextItemData m_itemData;
    private readonly int             m_oldDepth;
    private readonly int             m_newDepth;

    public Change_Ins_PageDesign_TextItem_DepthAction(Ins_TextItemData textData, int oldDepth,
                                                      int newDepth)
    {
        m_itemData = textData;
        m_oldDepth = oldDepth;
        m_newDepth = newDepth;

        // If the new depth is larger, new moves up by one and old moves down by one: 2 to 5 is
        // stored as old 1 and new 6. Otherwise, including equal depths, new drops and old rises: 3
        // to 3 is stored as old 4 and new 2.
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
