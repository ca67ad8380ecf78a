/*
 * Undoable move of one resize bar on a page item. The bar's offset at construction becomes the old
 * value, and undo or redo writes the old or new offset to that bar and then calls
 * NotifySlotSizeChanged.
 */
using UnityEngine;

public class Change_Ins_PageDesign_PageItem_ResizeSlotAction : Ins_PageDesign_UndoAction
{
    Ins_PageItemData m_itemData;
    int m_targetResizebarIndex = 0;

    float m_oldValue = 0.0f;
    float m_newValue = 0.0f;

    public Change_Ins_PageDesign_PageItem_ResizeSlotAction(Ins_PageItemData itemData, int index, float newValue)
    {
        m_itemData = itemData;
        m_targetResizebarIndex = index;
        // The index is used without a check here and in undo and redo, so it must remain valid for
        // ResizebarList throughout.
        m_oldValue = itemData.ResizebarList[index].offset;
        m_newValue = newValue;
    }

    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();
        m_itemData.ResizebarList[m_targetResizebarIndex].offset = m_oldValue;
        m_itemData.NotifySlotSizeChanged();
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        m_itemData.ResizebarList[m_targetResizebarIndex].offset = m_newValue;
        m_itemData.NotifySlotSizeChanged();
    }
}
