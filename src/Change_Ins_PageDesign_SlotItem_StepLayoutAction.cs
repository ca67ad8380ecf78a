/*
 * Records a step layout change for one or more slots, and optionally for the static default
 * layout, so that it can be undone and redone. Each slot's layout at recording time is kept in a
 * dictionary. Redo gives every recorded slot the one new layout, while undo puts each slot's own
 * old layout back.
 */
using System.Collections.Generic;
using Studio;
using Studio.Application;

public class Change_Ins_PageDesign_SlotItem_StepLayoutAction : Ins_PageDesign_UndoAction
{
    private Ins_PageItemData m_pageData;
    private bool m_isModifiedDefaultStepLayoutData = false;
    private Ins_StepItem_LayoutData m_oldDefaultStepLayoutData = null;
    private Ins_StepItem_LayoutData m_newDefaultStepLayoutData = null;
    /// <summary>
    /// Keys are the affected slots and values are their layouts before the change. Because this is
    /// a Dictionary, each slot can appear only once; adding it again, whether through the
    /// constructor or Add, throws.
    /// </summary>
    private Dictionary<Ins_SlotItemData, Ins_StepItem_LayoutData> m_oldSlotDataToLayoutDataDic = null;

    private Ins_StepItem_LayoutData m_newLayoutDataDic = null;

    public Change_Ins_PageDesign_SlotItem_StepLayoutAction()
    {
        m_oldSlotDataToLayoutDataDic = new Dictionary<Ins_SlotItemData, Ins_StepItem_LayoutData>();
    }

    /// <summary>
    /// Captures the static default layout as it is now, so this constructor must be called before
    /// the new default is assigned.
    /// </summary>
    public Change_Ins_PageDesign_SlotItem_StepLayoutAction(Ins_StepItem_LayoutData newDefaultStepLayoutData) : this()
    {
        m_isModifiedDefaultStepLayoutData = true;
        m_oldDefaultStepLayoutData = Ins_StepItem_LayoutData.DefaultLayoutData;
        m_newDefaultStepLayoutData = newDefaultStepLayoutData;
    }

    public Change_Ins_PageDesign_SlotItem_StepLayoutAction(Ins_SlotItemData slotData, Ins_StepItem_LayoutData newStepLayoutData): this()
    {
        m_oldSlotDataToLayoutDataDic.Add(slotData, slotData.StepItem_LayoutData);

        m_newLayoutDataDic = newStepLayoutData;
    }

    /// <summary>
    /// Appends more slots. Each call replaces the shared new layout, so after several calls the
    /// last layout given is the one redo applies to all slots. An empty list adds no slots but
    /// still replaces that layout.
    /// </summary>
    public void Add(List<Ins_SlotItemData>  slotDataList, Ins_StepItem_LayoutData newStepLayoutData)
    {
        foreach(Ins_SlotItemData slotData in slotDataList)
        {
            m_oldSlotDataToLayoutDataDic.Add(slotData, slotData.StepItem_LayoutData);
        }

        m_newLayoutDataDic = newStepLayoutData;
    }

	public override void undo()
    {
        ApplyCurrentSelectingItemMeta();

        if (m_isModifiedDefaultStepLayoutData)
        {
            Ins_StepItem_LayoutData.DefaultLayoutData = m_oldDefaultStepLayoutData;
        }

        foreach (Ins_SlotItemData slotData in m_oldSlotDataToLayoutDataDic.Keys)
        {
            slotData.StepItem_LayoutData = m_oldSlotDataToLayoutDataDic[slotData];
        }
	}
	
	public override void redo()
    {
        ApplyCurrentSelectingItemMeta(); 

        if (m_isModifiedDefaultStepLayoutData)
        {
            Ins_StepItem_LayoutData.DefaultLayoutData = m_newDefaultStepLayoutData;
        }

        foreach (Ins_SlotItemData slotData in m_oldSlotDataToLayoutDataDic.Keys)
        {
            // Every slot receives the same layout reference.
            slotData.StepItem_LayoutData = m_newLayoutDataDic;
        }
    }
}
