/// <summary>
/// Undoable addition or removal of one content item in a slot. isAdd picks the direction, and undo
/// always does the opposite of redo. Each call runs ApplyCurrentSelectingItemMeta first and
/// NotifySlotDataChanged after changing the slot.
/// </summary>
public class Change_Ins_PageDesign_ContentItem_AddDeleteAction : Ins_PageDesign_UndoAction
{
    Ins_IContentItemData m_itemData;
    Ins_SlotItemData m_parentSlot;

    /// <summary>
    /// The default true is always replaced by the constructor's argument.
    /// </summary>
    bool m_isAdd = true;
    public Change_Ins_PageDesign_ContentItem_AddDeleteAction(Ins_SlotItemData parentSlot, Ins_IContentItemData contentData, bool isAdd)
    {
        m_parentSlot = parentSlot;
        m_itemData = contentData;
        m_isAdd = isAdd;
    }

    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();
        if (m_isAdd)
        {
            m_parentSlot.RemoveContentData(m_itemData);
        }
        else
        {
            m_parentSlot.AddContentData(m_itemData);
        }

        m_parentSlot.NotifySlotDataChanged();
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        if (m_isAdd)
        {
            m_parentSlot.AddContentData(m_itemData);
        }
        else
        {
            m_parentSlot.RemoveContentData(m_itemData);
        }

        m_parentSlot.NotifySlotDataChanged();
    }
}
