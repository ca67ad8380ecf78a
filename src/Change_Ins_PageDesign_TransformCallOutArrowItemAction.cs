/*
 * Records a change to a callout arrow's position. The constructor reads the current ArrowPosition
 * as the old value, so it must be built before the new position is applied. Undo and redo each
 * restore the base class's saved selection and then assign the old or new Vector4.
 */
using UnityEngine;

public class Change_Ins_PageDesign_TransformCallOutArrowItemAction : Ins_PageDesign_UndoAction
{
	private readonly Ins_CalloutArrowItemData m_itemData;

    private readonly Vector4  m_oldArrowPosition;
    private readonly Vector4  m_newArrowPosition;

    public Change_Ins_PageDesign_TransformCallOutArrowItemAction(Ins_CalloutArrowItemData calloutArrowData,
                                                                 Vector4 newPosition)
    {
        m_itemData = calloutArrowData;

        m_oldArrowPosition = m_itemData.ArrowPosition;
        m_newArrowPosition = newPosition;
    }

    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();
        
        m_itemData.ArrowPosition = m_oldArrowPosition;
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        
        m_itemData.ArrowPosition = m_newArrowPosition;
    }
}
