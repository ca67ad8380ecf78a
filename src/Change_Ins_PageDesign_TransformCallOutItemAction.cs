/*
 * Records a move or resize of a callout, optionally together with a change to its per-line grid
 * count. The first constructor tracks only the rectangle, while the second also takes a snapshot
 * of the grid count. Undo and redo restore the saved selection, then set the rectangle and, when
 * it is tracked, the grid count.
 */
using UnityEngine;

public class Change_Ins_PageDesign_TransformCallOutItemAction : Ins_PageDesign_UndoAction
{
    private readonly CallOutItemData m_itemData;

    private readonly Rect m_oldContentRect;
    private readonly Rect m_newContentRect;
    /// <summary>
    /// -1 marks the grid count as not tracked. The rectangle-only constructor leaves both at -1, so
    /// undo and redo never touch CalloutGridMaxPerLine; if the item's current count is itself -1,
    /// undo skips it too.
    /// </summary>
    private readonly int  m_oldGridMaxPerLine = -1;
    private readonly int  m_newGridMaxPerLine = -1;
    
    public Change_Ins_PageDesign_TransformCallOutItemAction(CallOutItemData calloutData, Rect newRect)
    {
        m_itemData = calloutData;
        m_oldContentRect = calloutData.CalloutRect;
        
        m_newContentRect = newRect;
    }

    public Change_Ins_PageDesign_TransformCallOutItemAction(CallOutItemData calloutData, int gridMaxPerLine, Rect newRect)
    {
        m_itemData       = calloutData;
        m_oldGridMaxPerLine = calloutData.CalloutGridMaxPerLine;
        m_oldContentRect = calloutData.CalloutRect;
        
        m_newGridMaxPerLine = gridMaxPerLine;
        m_newContentRect = newRect;
    }
    
    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();
        
        m_itemData.CalloutRect = m_oldContentRect;

        if (m_oldGridMaxPerLine != -1)
        {
            m_itemData.CalloutGridMaxPerLine = m_oldGridMaxPerLine;
        }
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        
        m_itemData.CalloutRect = m_newContentRect;

        if (m_newGridMaxPerLine != -1)
        {
            m_itemData.CalloutGridMaxPerLine = m_newGridMaxPerLine;
        }
    }
}
