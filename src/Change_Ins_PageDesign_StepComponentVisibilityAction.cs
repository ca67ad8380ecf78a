/*
 * Records a change to which step components are shown (step number, parts list, submodel preview)
 * together with the step layout in the global style, optionally tied to one step. Undo restores
 * the global values. For a given step, undo also turns off that step's use of the global style and
 * gives it the new values as its own, with the layout set on the step's parent slot. Redo writes
 * the new values globally, clears the slot's own layout to null and sets the step back to the
 * global style.
 */
using Studio;
using Studio.Application;
using UnityEngine;

public class Change_Ins_PageDesign_StepComponentVisibilityAction : Ins_PageDesign_UndoAction
{
	private Ins_StyleData m_styleData;
    private Ins_StepItemData m_stepData;
    private bool m_oldStepNumber;
    private bool m_newStepNumber;
    private bool m_oldPartsList;
    private bool m_newPartsList;
    private bool m_oldSubModelPreview;
    private bool m_newSubModelPreview;
    private Ins_StepItem_LayoutData m_oldStepItemLayoutData;
    private Ins_StepItem_LayoutData m_newStepItemLayoutData;

    /// <summary>
    /// Old values are read from styleData here, so build the action before the style is changed;
    /// otherwise undo would restore the new values.
    /// </summary>
    public Change_Ins_PageDesign_StepComponentVisibilityAction(Ins_StyleData styleData, Ins_StepItemData stepData, bool newStepNumber, bool newPartsList, bool newSubModelPreview, Ins_StepItem_LayoutData newStepItemItemLayoutData)
    {
        this.m_styleData = styleData;
        this.m_stepData = stepData;

        m_oldStepNumber = styleData.IsVisibleStepNumber;
        m_oldPartsList = styleData.IsVisiblePartsList;
        m_oldSubModelPreview = styleData.IsVisibleSubmodelPreview;
        m_oldStepItemLayoutData = styleData.StepItemLayoutData;

        m_newStepNumber = newStepNumber;
        m_newPartsList = newPartsList;
        m_newSubModelPreview = newSubModelPreview;
        m_newStepItemLayoutData = newStepItemItemLayoutData;
    }
	
	public override void undo()
    {
        ApplyCurrentSelectingItemMeta();
        m_styleData.IsVisibleStepNumber = m_oldStepNumber;
        m_styleData.IsVisiblePartsList = m_oldPartsList;
        m_styleData.IsVisibleSubmodelPreview = m_oldSubModelPreview;
        m_styleData.StepItemLayoutData = m_oldStepItemLayoutData;

        // m_stepData.ParentSlotItemData must be non-null whenever a step is given, because both
        // undo and redo dereference it.
        if (m_stepData != null)
        {
            m_stepData.IsStepComponentsUseGlobalStyle = false;

            m_stepData.IsShowStepNumber = m_newStepNumber;
            m_stepData.IsShow_PartList = m_newPartsList;
            m_stepData.IsShowSubmodelPreview = m_newSubModelPreview;

            m_stepData.ParentSlotItemData.StepItem_LayoutData = m_newStepItemLayoutData;
        }
    }
	
	public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        m_styleData.IsVisibleStepNumber = m_newStepNumber;
        m_styleData.IsVisiblePartsList = m_newPartsList;
        m_styleData.IsVisibleSubmodelPreview = m_newSubModelPreview;
        m_styleData.StepItemLayoutData = m_newStepItemLayoutData;

        if (m_stepData != null)
        {
            m_stepData.ParentSlotItemData.StepItem_LayoutData = null;
            m_stepData.IsStepComponentsUseGlobalStyle = true;

        }
    }
}
