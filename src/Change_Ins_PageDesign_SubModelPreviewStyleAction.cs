/*
 * Records one change to the submodel-preview style so it can be undone and redone: visibility,
 * background, border, multiplier display, font and padding. The constructor reads every old value
 * from the shared style object, so it has to run before the new values are written there; the new
 * values come from its arguments. Redo writes the new values into the shared style and, when a
 * step is given, only switches that step to follow the shared style. Undo writes the old values
 * back into the shared style. For a step, it also copies the same old values into the step's own
 * fields and takes the step off the shared style. Each starts by restoring the page-design
 * selection held by the base class.
 */
using UnityEngine;

public class Change_Ins_PageDesign_SubModelPreviewStyleAction : Ins_PageDesign_UndoAction
{
    private readonly Ins_StyleData m_styleData;
    /// <summary>
    /// May be null, and then undo and redo change only the shared style.
    /// </summary>
    private readonly Ins_StepItemData m_StepData;
    
    /// <summary>
    /// Each setting is held as an old/new pair. The old half is read from the shared style at
    /// construction, and the new half comes from the caller.
    /// </summary>
    private readonly bool   m_oldVisible;
    private readonly bool   m_newVisible;
    private readonly bool   m_oldIsUsingBackground;
    private readonly bool   m_newIsUsingBackground;
    private readonly Color m_oldBgColor;
    private readonly Color m_newBgColor;
    private readonly bool   m_oldIsUsingBorder;
    private readonly bool   m_newIsUsingBorder;
    private readonly Color m_oldBorderColor;
    private readonly Color m_newBorderColor;
    private readonly int    m_oldBorderThickness;
    private readonly int    m_newBorderThickness;
    private readonly int    m_oldBorderRadius;
    private readonly int    m_newBorderRadius;
    private readonly bool   m_oldIsShowMultiplier;
    private readonly bool   m_newIsShowMultiplier;
    
    private readonly string              m_oldFontFamily;
    private readonly string              m_newFontFamily;
    private readonly FontStyle           m_oldFontStyle;
    private readonly FontStyle           m_newFontStyle;
    private readonly int                 m_oldFontSize;
    private readonly int                 m_newFontSize;
    private readonly Color               m_oldFontColor;
    private readonly Color               m_newFontColor;
    private readonly Vector4             m_oldPaddingInMili;
    private readonly Vector4             m_NewPaddingInMili;
    /// <summary>
    /// PaddingUnit is one property on the shared style that the step-number style action also
    /// writes, so undoing either action resets the unit for both.
    /// </summary>
    private readonly Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
    private readonly Ins_StyleHelper.LengthUnitT m_newPaddingUnit;
    
    public Change_Ins_PageDesign_SubModelPreviewStyleAction(Ins_StyleData styleData, 
                                                            Ins_StepItemData stepData, 
                                                            bool newVisible,
                                                            
                                                            bool newUseBGColor, 
                                                            Color newBGColor, 
                                                            bool newUseBorder,
                                                            Color newBordercolor,
                                                            int newBorderThickness,
                                                            int newBorderRadius,
                                                            bool newIsShowMultiplier,
                                                            
                                                            string newFontFamily, 
                                                            FontStyle newFontStyle, 
                                                            int newFontSize, 
                                                            Color newFontColor,
                                                            Vector4 newPadding,
                                                            Ins_StyleHelper.LengthUnitT newPaddingUnit)
    {
        // Colours, vectors and numbers are value types and the font family is an immutable string,
        // so later edits to the shared style do not alter these snapshots.
        m_styleData              =  styleData;
        m_StepData               =  stepData;
        
        m_oldBgColor               = styleData.SubmodelPreviewBgColor;
        m_oldBorderColor           = styleData.SubmodelPreviewBorderColor;
        m_oldPaddingInMili       = styleData.SubmodelPreviewPaddingInMili;
        
        m_oldVisible               = styleData.IsVisibleSubmodelPreview;
        m_oldIsUsingBackground     = styleData.IsSubmodelPreviewUseBgColor;
        m_oldIsUsingBorder         = styleData.IsSubmodelPreviewUseBorderColor;
        m_oldBorderThickness       = styleData.SubmodelPreviewBorderThickness;
        m_oldBorderRadius          = styleData.SubmodelPreviewBorderRadius;
        m_oldIsShowMultiplier      = styleData.IsVisibleSubmodelPreviewMultiplier;
        
        m_oldFontFamily            = styleData.SubModelPreviewFontFamily;
        m_oldFontStyle             = styleData.SubModelPreviewFontStyle;
        m_oldFontSize              = styleData.SubModelPreviewFontSize;
        m_oldFontColor             = styleData.SubModelPreviewFontColor;
        m_oldPaddingUnit           = styleData.PaddingUnit;
        
        m_newVisible               = newVisible;
        m_newIsUsingBackground     = newUseBGColor;
        m_newIsUsingBorder         = newUseBorder;
        m_newBorderThickness       = newBorderThickness;
        m_newBorderRadius          = newBorderRadius;
        m_newIsShowMultiplier      = newIsShowMultiplier;
        
        m_newFontFamily            = newFontFamily;
        m_newFontStyle             = newFontStyle;
        m_newFontSize              = newFontSize;
        m_newFontColor             = newFontColor;
        m_newBgColor               = newBGColor;
        m_newBorderColor           = newBordercolor;
        m_NewPaddingInMili         = newPadding;
        m_newPaddingUnit = newPaddingUnit;
    }

    public override void undo()
    {   
        // Restore the selection recorded at construction before any data is changed.
        ApplyCurrentSelectingItemMeta();

        // Old values go back to the same shared-style properties that redo writes, so undo and
        // then redo returns the style to the new state.
        m_styleData.IsVisibleSubmodelPreview = m_oldVisible;
        m_styleData.IsSubmodelPreviewUseBgColor = m_oldIsUsingBackground;
        m_styleData.SubmodelPreviewBgColor = m_oldBgColor;
        m_styleData.IsSubmodelPreviewUseBorderColor = m_oldIsUsingBorder;
        m_styleData.SubmodelPreviewBorderColor = m_oldBorderColor;
        m_styleData.SubmodelPreviewBorderThickness = m_oldBorderThickness;
        m_styleData.SubmodelPreviewBorderRadius = m_oldBorderRadius;
        m_styleData.IsVisibleSubmodelPreviewMultiplier = m_oldIsShowMultiplier;

        m_styleData.SubModelPreviewFontFamily = m_oldFontFamily;
        m_styleData.SubModelPreviewFontStyle = m_oldFontStyle;
        m_styleData.SubModelPreviewFontSize = m_oldFontSize;
        m_styleData.SubModelPreviewFontColor = m_oldFontColor;
        m_styleData.SubmodelPreviewPaddingInMili = m_oldPaddingInMili;
        m_styleData.PaddingUnit = m_oldPaddingUnit;

        // With a step, the old values are also written to the step under its own property names.
        // For example, IsSubmodelPreviewUseBgColor on the style corresponds to
        // IsSubModelUseBackground on the step.
        if (m_StepData != null)
        {
            // The step is switched off the shared style and filled with the old values. Visibility
            // is not among them, so it is restored only on the shared style.
            m_StepData.IsSubModelPreviewUseGlobalStyle = false;
            m_StepData.IsSubModelUseBackground = m_oldIsUsingBackground;
            m_StepData.SubmodelPreviewBgColor = m_oldBgColor;
            m_StepData.IsSubModelUseBorder = m_oldIsUsingBorder;
            m_StepData.SubmodelPreviewBorderColor = m_oldBorderColor;
            m_StepData.SubmodelPreviewBorderThickness = m_oldBorderThickness;
            m_StepData.SubmodelPreviewBorderRadius = m_oldBorderRadius;
            m_StepData.IsShowSubmodelPreviewMultiplier = m_oldIsShowMultiplier;

            m_StepData.SubModelPreviewFontFamily = m_oldFontFamily;
            m_StepData.SubModelPreviewFontStyle = m_oldFontStyle;
            m_StepData.SubModelPreviewFontSize = m_oldFontSize;
            m_StepData.SubModelPreviewFontColor = m_oldFontColor;
            m_StepData.SubmodelPreviewPaddingInMili = m_oldPaddingInMili;
            m_StepData.PaddingUnit = m_oldPaddingUnit;
        }
        
    }

    public override void redo()
    {   
        ApplyCurrentSelectingItemMeta();

        // New values are written to the same properties as in undo, so the two mirror each other
        // on the shared style.
        m_styleData.IsVisibleSubmodelPreview = m_newVisible;
        m_styleData.IsSubmodelPreviewUseBgColor = m_newIsUsingBackground;
        m_styleData.SubmodelPreviewBgColor = m_newBgColor;
        m_styleData.IsSubmodelPreviewUseBorderColor = m_newIsUsingBorder;
        m_styleData.SubmodelPreviewBorderColor = m_newBorderColor;
        m_styleData.SubmodelPreviewBorderThickness = m_newBorderThickness;
        m_styleData.SubmodelPreviewBorderRadius = m_newBorderRadius;
        m_styleData.IsVisibleSubmodelPreviewMultiplier = m_newIsShowMultiplier;
        
        m_styleData.SubModelPreviewFontFamily = m_newFontFamily;
        m_styleData.SubModelPreviewFontStyle = m_newFontStyle;
        m_styleData.SubModelPreviewFontSize = m_newFontSize;
        m_styleData.SubModelPreviewFontColor = m_newFontColor;
        m_styleData.SubmodelPreviewPaddingInMili = m_NewPaddingInMili;
        m_styleData.PaddingUnit = m_newPaddingUnit;

        // Redo leaves the step's own fields as undo set them and only switches the step back to
        // the shared style.
        if (m_StepData != null)
        {
            m_StepData.IsSubModelPreviewUseGlobalStyle = true;
        }
    }
}
