/*
 * Records one change to the step-number style so it can be undone and redone. The constructor
 * reads the current settings from the shared style object as the old values, so it has to run
 * before the new values are written there, and it keeps the new values it is given. Redo writes
 * the new values into the shared style and, when a step is given, makes that step follow the
 * shared style. Undo writes the old values back into the shared style, copies them into the step's
 * own fields and takes the step off the shared style. Both first restore the page-design selection
 * captured by the base class.
 */
using UnityEngine;

public class Change_Ins_PageDesign_StepNumberStyleAction : Ins_PageDesign_UndoAction
{

    /// <summary>
    /// Shared style that both undo and redo write to. The step below may be null, and then only
    /// this object changes.
    /// </summary>
    private readonly Ins_StyleData m_styleData;
    private readonly Ins_StepItemData m_stepData;

    /// <summary>
    /// Visibility is kept only on the shared style, and neither undo nor redo copies it to the
    /// step.
    /// </summary>
    private readonly bool   m_oldVisible;
    private readonly bool   m_newVisible;

    private readonly string    m_oldFontFamily;
    private readonly string    m_newFontFamily;
    private readonly FontStyle m_oldFontStyle;
    private readonly FontStyle m_newFontStyle;
    private readonly int       m_oldFontSize;
    private readonly int       m_newFontSize;
    private readonly Color     m_oldFontColor;
    private readonly Color     m_newFontColor;
    private readonly Vector4   m_oldPaddingInMili;
    private readonly Vector4   m_NewPaddingInMili;
    
    /// <summary>
    /// PaddingUnit is a single property on the shared style, and the submodel-preview style action
    /// writes the same property, so undoing either action resets the unit for both.
    /// </summary>
    private readonly Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
    private readonly Ins_StyleHelper.LengthUnitT m_newPaddingUnit;

    public Change_Ins_PageDesign_StepNumberStyleAction(Ins_StyleData styleData, 
                                                            Ins_StepItemData stepData, 
                                                            bool newVisible,
                                                            string newFontFamily, 
                                                            FontStyle newFontStyle, 
                                                            int newFontSize, 
                                                            Color newFontColor,
                                                            Vector4 newPadding,
                                                            Ins_StyleHelper.LengthUnitT newPaddingUnit)
    {
        m_styleData   = styleData;
        m_stepData    = stepData;
        
        m_oldVisible    = styleData.IsVisibleStepNumber;
        m_oldFontFamily = styleData.StepNumberFontFamily;
        m_oldFontStyle  = styleData.StepNumberFontStyle;
        m_oldFontSize   = styleData.StepNumberFontSize;
        m_oldFontColor  = styleData.StepNumberFontColor;
        m_oldPaddingInMili  = styleData.StepNumberPaddingInMili;
        m_oldPaddingUnit = styleData.PaddingUnit;

        m_newVisible    = newVisible;
        m_newFontFamily = newFontFamily;
        m_newFontStyle  = newFontStyle;
        m_newFontSize   = newFontSize;
        m_newFontColor  = newFontColor;
        m_NewPaddingInMili = newPadding;
        m_newPaddingUnit = newPaddingUnit;
    }

    public override void undo()
    {
        // Put back the selection recorded when the action was made, before touching any data.
        ApplyCurrentSelectingItemMeta();

        //Global Style
        m_styleData.IsVisibleStepNumber = m_oldVisible;
        m_styleData.StepNumberFontFamily = m_oldFontFamily;
        m_styleData.StepNumberFontStyle = m_oldFontStyle;
        m_styleData.StepNumberFontSize = m_oldFontSize;
        m_styleData.StepNumberFontColor = m_oldFontColor;
        m_styleData.StepNumberPaddingInMili = m_oldPaddingInMili;
        m_styleData.PaddingUnit = m_oldPaddingUnit;
        
        if (m_stepData != null)
        {
            // The step leaves the shared style and gets the old values as its own, so its fields
            // hold the values from before the change.
            m_stepData.IsStepNumberUseGlobalStyle = false;

            m_stepData.StepNumberFontFamily = m_oldFontFamily;
            m_stepData.StepNumberFontStyle  = m_oldFontStyle;
            m_stepData.StepNumberFontSize   = m_oldFontSize;
            m_stepData.StepNumberFontColor  = m_oldFontColor;
            m_stepData.StepNumberPaddingInMili = m_oldPaddingInMili;
            m_stepData.PaddingUnit = m_oldPaddingUnit;
        }
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        
        //Global Style
        m_styleData.IsVisibleStepNumber = m_newVisible;
        m_styleData.StepNumberFontFamily  = m_newFontFamily;
        m_styleData.StepNumberFontStyle  = m_newFontStyle;
        m_styleData.StepNumberFontSize  = m_newFontSize;
        m_styleData.StepNumberFontColor  = m_newFontColor;
        m_styleData.StepNumberPaddingInMili = m_NewPaddingInMili;
        m_styleData.PaddingUnit = m_newPaddingUnit;
        
        if (m_stepData != null)
        {
            // Only the flag changes here. The step's own fields keep whatever undo put there.
            m_stepData.IsStepNumberUseGlobalStyle = true;
        }
    }
}
