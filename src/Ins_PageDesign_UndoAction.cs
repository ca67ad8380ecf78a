/*
 * Base class for page-design undo actions. It captures the page-design selection at construction
 * and can put it back later. The constructor copies the selected page-card list and reads the
 * current page, slot and step selections, so both page-design views must exist and it must run
 * before the selection changes. Subclasses call ApplyCurrentSelectingItemMeta at the start of undo
 * and redo.
 */
using System.Collections.Generic;

public abstract class Ins_PageDesign_UndoAction : IUndoAction
{
    private readonly List<Ins_PageDesign_PageCardItemMeta> m_SelectingPageCardItemMetaList;
    private readonly Ins_PageDesign_StepItemMeta m_SelectingStepItemMeta;
    private readonly Ins_PageDesign_SlotItemMeta m_SelectingSlotItemMeta;
    private readonly Ins_PageDesign_PageItemMeta m_SelectingPageItemMeta;

    public Ins_PageDesign_UndoAction()
    {
        m_SelectingPageCardItemMetaList = new List<Ins_PageDesign_PageCardItemMeta>(Ins_PageDesign_PageCardList.Current.SelectedPageCardMetaList);
        m_SelectingPageItemMeta         = Ins_PageDesign_PageView.Current.CurrentPageMeta;
        m_SelectingSlotItemMeta = Ins_PageDesign_PageView.Current.SelectingSlotMeta;
        m_SelectingStepItemMeta = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;
    }

    public bool IsSubAction { get; set; }

    public void ApplyCurrentSelectingItemMeta()
    {
        // The saved cards are copied into the existing list rather than replacing it, so anything
        // holding that list sees the change.
        Ins_PageDesign_PageCardList.Current.SelectedPageCardMetaList.Clear();
        Ins_PageDesign_PageCardList.Current.SelectedPageCardMetaList.AddRange(m_SelectingPageCardItemMetaList);
        Ins_PageDesign_PageView.Current.CurrentPageMeta    = m_SelectingPageItemMeta;
        Ins_PageDesign_PageView.Current.SelectingSlotMeta = m_SelectingSlotItemMeta;
        Ins_PageDesign_PageView.Current.SelectingStepItemMeta = m_SelectingStepItemMeta;
    }

    public abstract void undo();
    public abstract void redo();
}
