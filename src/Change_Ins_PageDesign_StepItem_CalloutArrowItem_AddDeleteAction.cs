/*
 * Records the adding or removing of one arrow on a callout so that it can be undone and redone.
 * m_isAdd decides the direction: undoing an add removes the arrow, and undoing a delete reinserts
 * it at m_index, with redo doing the opposite. The callout's NotifyCalloutDataChanged is called
 * after either change.
 */
using Studio;
using Studio.Application;
using UnityEngine;

public class Change_Ins_PageDesign_StepItem_CalloutArrowItem_AddDeleteAction : Ins_PageDesign_UndoAction
{
    private Ins_CalloutArrowItemData m_itemData;
    private CallOutItemData m_parentCallout;
    private bool m_isAdd;
    /// <summary>
    /// Holds -1 only until the constructor stores the caller's index.
    /// </summary>
    private int m_index = -1;
    public Change_Ins_PageDesign_StepItem_CalloutArrowItem_AddDeleteAction(CallOutItemData parentCallout, Ins_CalloutArrowItemData arrowData, int index, bool isAdd)
	{
        m_parentCallout = parentCallout;
        m_itemData = arrowData;
        m_index = index;
        m_isAdd = isAdd;
    }
	
	public override void undo()
    {
        ApplyCurrentSelectingItemMeta();

        if (m_isAdd)
        {
            m_parentCallout.RemoveArrowData(m_itemData);
        }
        else
        {
            m_parentCallout.AddArrowData(m_itemData, m_index);
        }

        m_parentCallout.NotifyCalloutDataChanged();
    }
	
	public override void redo()
    {
        ApplyCurrentSelectingItemMeta();

        if (m_isAdd)
        {
            m_parentCallout.AddArrowData(m_itemData, m_index);
        }
        else
        {
            m_parentCallout.RemoveArrowData(m_itemData);
        }

        m_parentCallout.NotifyCalloutDataChanged();
    }

}
