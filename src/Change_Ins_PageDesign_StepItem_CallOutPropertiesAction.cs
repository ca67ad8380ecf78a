/*
 * Records one edit of a single callout's properties so that it can be undone and redone. The
 * properties cover whether the callout follows the global style, its row layout, background,
 * border, divider, number and multiplier text, arrows, padding and margin. The constructor copies
 * the callout's current values as the old set and keeps the caller's values as the new set; undo
 * and redo each write one full set back. Only the given CallOutItemData changes, and no global
 * style object is involved. ApplyCurrentSelectingItemMeta runs first, and IsUseGlobalStyle is
 * written last.
 */
using Studio;
using Studio.Application;
using UnityEngine;

/// <summary>
/// Each pair holds the before and after values of one callout property. Color and Vector types are
/// Unity structs, so these copies are unaffected by later edits to the callout.
/// </summary>
public class Change_Ins_PageDesign_StepItem_CallOutPropertiesAction : Ins_PageDesign_UndoAction
{
    /// <summary>
    /// The callout being edited in place; undo and redo both write into this reference.
    /// </summary>
    private CallOutItemData m_itemData;

    /// <summary>
    /// Restored like the other fields, but written after all of them in both undo and redo.
    /// </summary>
    private bool m_oldGlobalStyle;
    private bool m_newGlobalStyle;
    private bool m_oldShowAsRow;
    private bool m_newShowAsRow;
    private bool m_oldIsUsingBackground;
    private bool m_newIsUsingBackground;
    private Color m_oldBgColor;
    private Color m_newBgColor;
    private bool m_oldIsUsingBorder;
    private bool m_newIsUsingBorder;
    private Color m_oldBorderColor;
    private Color m_newBorderColor;
    private int m_oldBorderThickness;
    private int m_newBorderThickness;
    /// <summary>
    /// Border radius is stored as an int, like the thicknesses, so fractional values cannot be
    /// recorded.
    /// </summary>
    private int m_oldBorderRadius;
    private int m_newBorderRadius;
    private bool m_oldIsShowDivider;
    private bool m_newIsShowDivider;
    private Color m_oldDividerColor;
    private Color m_newDividerColor;
    private int m_oldDividerThickness;
    private int m_newDividerThickness;
    /// <summary>
    /// These fields carry a StepNumber name but are read from and written to the callout's
    /// CallOutFont properties.
    /// </summary>
    private string m_oldStepNumberFontFamily;
    private string m_newStepNumberFontFamily;
    private FontStyle m_oldStepNumberFontStyle;
    private FontStyle m_newStepNumberFontStyle;
    private int m_oldStepNumberFontSize;
    private int m_newStepNumberFontSize;
    private Color m_oldStepNumberFontColor;
    private Color m_newStepNumberFontColor;
    /// <summary>
    /// The multiplier's position and font are stored and restored whatever this flag holds, so
    /// hiding the multiplier does not lose them.
    /// </summary>
    private bool m_oldIsShowMultiplier;              
    private bool m_newIsShowMultiplier;
    /// <summary>
    /// Position of the multiplier, kept as given with no clamping.
    /// </summary>
    private Vector2 m_oldMultiplierPos;
    private Vector2 m_newMultiplierPos;
    private string m_oldMultiplierFontFamily;
    private string m_newMultiplierFontFamily;
    private FontStyle m_oldMultiplierFontStyle;
    private FontStyle m_newMultiplierFontStyle;
    private int m_oldMultiplierFontSize;
    private int m_newMultiplierFontSize;
    private Color m_oldMultiplierFontColor;
    private Color m_newMultiplierFontColor;
    /// <summary>
    /// Arrow style, thickness and color are values held on the callout itself. The arrow list is
    /// changed by Change_Ins_PageDesign_StepItem_CalloutArrowItem_AddDeleteAction, not here.
    /// </summary>
    private Ins_StyleHelper.ArrowStyleT m_oldArrowStyle;
    private Ins_StyleHelper.ArrowStyleT m_newArrowStyle;
    private int m_oldArrowThickness;
    private int m_newArrowThickness;
    private Color m_oldArrowColor;
    private Color m_newArrowColor;
    /// <summary>
    /// Padding and margin both have four components. The unit pair beside them is restored with
    /// them, so the numbers and the unit stay matched.
    /// </summary>
    private Vector4 m_oldPaddingInMili;
    private Vector4 m_newPaddingInMili;
    private Vector4 m_oldMarginInMili;
    private Vector4 m_newMarginInMili;
    private Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
    private Ins_StyleHelper.LengthUnitT m_newPaddingUnit;

    /// <summary>
    /// All old values are read here from callOutItemData, so the action must be built before the
    /// new values are written into it; otherwise both sets would match and undo would have no
    /// effect. No value is range-checked, so a zero or negative thickness, size or radius is stored
    /// and written as given.
    /// </summary>
    public Change_Ins_PageDesign_StepItem_CallOutPropertiesAction(CallOutItemData callOutItemData, 
                                                                  bool newUseGlobalStyle,
                                                                  bool newShowAsRow,
                                                                  bool newUseBGColor, 
                                                                  Color newBGColor, 
                                                                  bool newUseBorder, 
                                                                  Color newBordercolor, 
                                                                  int newBorderThickness, 
                                                                  int newBorderRadius , 
                                                                  bool newShowDivider,
                                                                  Color newDividerColor, 
                                                                  int newDividerThickness, 
                                                                  string newStepNumberFontFamily, 
                                                                  FontStyle newStepNumberFontStyle, 
                                                                  int newStepNumberFontSize, 
                                                                  Color newStepNumberFontColor,
                                                                  bool newIsShowMultiplier,                                               
                                                                  Vector2 newMultiplierPos, 
                                                                  string newMultiplierFontFamily, 
                                                                  FontStyle newMultiplierFontStyle, 
                                                                  int newMultiplierFontSize, 
                                                                  Color newMultiplierFontColor, 
                                                                  Ins_StyleHelper.ArrowStyleT newArrowStyle, 
                                                                  int newArrowThickness, 
                                                                  Color newArrowColor,
                                                                  Vector4 newPadding, 
                                                                  Vector4 newMargin, 
                                                                  Ins_StyleHelper.LengthUnitT newPaddingUnit
                                                                ) 
    
    {
        m_itemData = callOutItemData;

        // Snapshot of the callout as it stands, including its global style flag, taken before any
        // new value is stored.
        m_oldGlobalStyle = callOutItemData.IsUseGlobalStyle;
        m_oldShowAsRow = callOutItemData.IsCalloutAsRows;
        m_oldIsUsingBackground = callOutItemData.IsUseBackground;
        m_oldBgColor = callOutItemData.BgColor;
        m_oldIsUsingBorder = callOutItemData.IsUseBorder;
        m_oldBorderColor = callOutItemData.BorderColor;
        m_oldBorderThickness = callOutItemData.BorderThickness;
        m_oldBorderRadius = callOutItemData.BorderRadius;
        m_oldIsShowDivider = callOutItemData.IsShowDivider;
        m_oldDividerColor = callOutItemData.DividerColor;
        m_oldDividerThickness = callOutItemData.DividerThickness;
        m_oldStepNumberFontFamily = callOutItemData.CallOutFontFamily;
        m_oldStepNumberFontStyle = callOutItemData.CallOutFontStyle;
        m_oldStepNumberFontSize = callOutItemData.CallOutFontSize;
        m_oldStepNumberFontColor = callOutItemData.CallOutFontColor;
        m_oldIsShowMultiplier = callOutItemData.IsShowMultiplier;
        m_oldMultiplierPos = callOutItemData.MultiplierPos;
        m_oldMultiplierFontFamily = callOutItemData.MultiplierFontFamily;
        m_oldMultiplierFontStyle = callOutItemData.MultiplierFontStyle;
        m_oldMultiplierFontSize = callOutItemData.MultiplierFontSize;
        m_oldMultiplierFontColor = callOutItemData.MultiplierFontColor;
        m_oldArrowStyle = callOutItemData.ArrowStyle;
        m_oldArrowThickness = callOutItemData.ArrowThickness;
        m_oldArrowColor = callOutItemData.ArrowColor;
        m_oldPaddingInMili = callOutItemData.PaddingInMili;
        m_oldMarginInMili = callOutItemData.MarginInMili;
        m_oldPaddingUnit = callOutItemData.PaddingUnit;


        // The new set is kept exactly as passed.
        m_newGlobalStyle = newUseGlobalStyle;
        m_newShowAsRow = newShowAsRow;
        m_newIsUsingBackground = newUseBGColor;
        m_newBgColor = newBGColor;
        m_newIsUsingBorder = newUseBorder;
        m_newBorderColor = newBordercolor;
        m_newBorderThickness = newBorderThickness;
        m_newBorderRadius = newBorderRadius ;
        m_newIsShowDivider = newShowDivider;
        m_newDividerColor = newDividerColor;
        m_newDividerThickness = newDividerThickness;
        m_newStepNumberFontFamily = newStepNumberFontFamily;
        m_newStepNumberFontStyle = newStepNumberFontStyle;
        m_newStepNumberFontSize = newStepNumberFontSize;
        m_newStepNumberFontColor = newStepNumberFontColor;
        m_newIsShowMultiplier = newIsShowMultiplier;
        m_newMultiplierPos = newMultiplierPos;
        m_newMultiplierFontFamily = newMultiplierFontFamily;
        m_newMultiplierFontStyle = newMultiplierFontStyle;
        m_newMultiplierFontSize = newMultiplierFontSize;
        m_newMultiplierFontColor = newMultiplierFontColor;
        m_newArrowStyle = newArrowStyle;
        m_newArrowThickness = newArrowThickness;
        m_newArrowColor = newArrowColor;
        m_newPaddingInMili = newPadding;
        m_newMarginInMili = newMargin;
        m_newPaddingUnit = newPaddingUnit;
    }
	
	/// <summary>
	/// Writes each old value back in field order, ending with the global style flag. Example: a
	/// border thickness recorded as 2 and edited to 5 becomes 2 again here. A callout that followed
	/// the global style before the edit has IsUseGlobalStyle set back to true at the end.
	/// </summary>
	public override void undo()
    {
        ApplyCurrentSelectingItemMeta();
        
        // The properties undo writes match, one to one, the properties the constructor read. A
        // property added to the snapshot needs a line here and a line in redo.
        m_itemData.IsCalloutAsRows = m_oldShowAsRow;
        m_itemData.IsUseBackground = m_oldIsUsingBackground;
        m_itemData.BgColor = m_oldBgColor;
        m_itemData.IsUseBorder = m_oldIsUsingBorder;
        m_itemData.BorderColor = m_oldBorderColor;
        m_itemData.BorderThickness = m_oldBorderThickness;
        m_itemData.BorderRadius = m_oldBorderRadius;
        m_itemData.IsShowDivider = m_oldIsShowDivider;
        m_itemData.DividerColor = m_oldDividerColor;
        m_itemData.DividerThickness = m_oldDividerThickness;
        m_itemData.CallOutFontFamily = m_oldStepNumberFontFamily;
        m_itemData.CallOutFontStyle = m_oldStepNumberFontStyle;
        m_itemData.CallOutFontSize = m_oldStepNumberFontSize;
        m_itemData.CallOutFontColor = m_oldStepNumberFontColor;
        m_itemData.IsShowMultiplier = m_oldIsShowMultiplier;
        m_itemData.MultiplierPos = m_oldMultiplierPos;
        m_itemData.MultiplierFontFamily = m_oldMultiplierFontFamily;
        m_itemData.MultiplierFontStyle = m_oldMultiplierFontStyle;
        m_itemData.MultiplierFontSize = m_oldMultiplierFontSize;
        m_itemData.MultiplierFontColor = m_oldMultiplierFontColor;
        m_itemData.ArrowStyle = m_oldArrowStyle;
        m_itemData.ArrowThickness = m_oldArrowThickness;
        m_itemData.ArrowColor = m_oldArrowColor;
        m_itemData.PaddingInMili = m_oldPaddingInMili;
        m_itemData.MarginInMili = m_oldMarginInMili;
        m_itemData.PaddingUnit = m_oldPaddingUnit;
        // Kept as the last assignment in both undo and redo; new fields belong above it.
        m_itemData.IsUseGlobalStyle = m_oldGlobalStyle;
    }
	
	/// <summary>
	/// Mirror of undo using the new set, again ending with the global style flag, so repeated undo
	/// and redo alternate between the two recorded states.
	/// </summary>
	public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        
        // Each new value goes to the same property its old counterpart was read from.
        m_itemData.IsCalloutAsRows = m_newShowAsRow;
        m_itemData.IsUseBackground = m_newIsUsingBackground;
        m_itemData.BgColor = m_newBgColor;
        m_itemData.IsUseBorder = m_newIsUsingBorder;
        m_itemData.BorderColor = m_newBorderColor;
        m_itemData.BorderThickness = m_newBorderThickness;
        m_itemData.BorderRadius = m_newBorderRadius;
        m_itemData.IsShowDivider = m_newIsShowDivider;
        m_itemData.DividerColor = m_newDividerColor;
        m_itemData.DividerThickness = m_newDividerThickness;
        m_itemData.CallOutFontFamily = m_newStepNumberFontFamily;
        m_itemData.CallOutFontStyle = m_newStepNumberFontStyle;
        m_itemData.CallOutFontSize = m_newStepNumberFontSize;
        m_itemData.CallOutFontColor = m_newStepNumberFontColor;
        m_itemData.IsShowMultiplier = m_newIsShowMultiplier;
        m_itemData.MultiplierPos = m_newMultiplierPos;
        m_itemData.MultiplierFontFamily = m_newMultiplierFontFamily;
        m_itemData.MultiplierFontStyle = m_newMultiplierFontStyle;
        m_itemData.MultiplierFontSize = m_newMultiplierFontSize;
        m_itemData.MultiplierFontColor = m_newMultiplierFontColor;
        m_itemData.ArrowStyle = m_newArrowStyle;
        m_itemData.ArrowThickness = m_newArrowThickness;
        m_itemData.ArrowColor = m_newArrowColor;
        m_itemData.PaddingInMili = m_newPaddingInMili;
        m_itemData.MarginInMili = m_newMarginInMili;
        m_itemData.PaddingUnit = m_newPaddingUnit;
        // Written after all other values, as in undo.
        m_itemData.IsUseGlobalStyle = m_newGlobalStyle;
    }
}
