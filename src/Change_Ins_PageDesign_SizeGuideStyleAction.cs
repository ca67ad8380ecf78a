/*
 * Records one edit of the part size guide style, covering both the guide box and its length
 * indicator, so that it can be undone and redone. The constructor copies every current value out
 * of the shared Ins_StyleData as the old set and keeps the caller's values as the new set. Undo
 * and redo then write one set or the other back. When a size guide item is given, undo also copies
 * the old set into that item's own fields and marks it as not using the global style, while redo
 * only switches the item back to the global style. ApplyCurrentSelectingItemMeta runs before any
 * field is written.
 */
using Studio;
using Studio.Application;
using UnityEngine;

/// <summary>
/// Each old/new pair below holds one size guide property. Color, Vector2 and Vector4 are Unity
/// structs, so the snapshot holds copies that later edits to the style data cannot change.
/// </summary>
public class Change_Ins_PageDesign_SizeGuideStyleAction : Ins_PageDesign_UndoAction
{
	/// <summary>
	/// Shared style object whose size guide fields undo and redo overwrite. It is held by
	/// reference, so the action changes the live style, not a copy.
	/// </summary>
	private Ins_StyleData m_styleData;
    /// <summary>
    /// Optional item that is switched between its own style and the global one. When it is null,
    /// only the global style is touched and every item-related step is skipped.
    /// </summary>
    private InstructionMaker.DataV2.SizeGuideItemData m_SizeGuideItemData;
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
    private int m_oldBorderRadius;
    private int m_newBorderRadius;
    private string m_oldFontFamily;
    private string m_newFontFamily;
    private FontStyle m_oldFontStyle;
    private FontStyle m_newFontStyle;
    private int m_oldFontSize;
    private int m_newFontSize;
    private Color m_oldFontColor;
    private Color m_newFontColor;
    /// <summary>
    /// Padding has four components and the assembly margin has two; both are stored as given. The
    /// unit pair below is captured with them, so undo restores the values and the unit together.
    /// </summary>
    private Vector4 m_oldPaddingInMili;
    private Vector4 m_NewPaddingInMili;
    private Vector2 m_oldAssemblyMarginInMili;
    private Vector2 m_NewAssemblyMarginInMili;
    private Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
    private Ins_StyleHelper.LengthUnitT m_newPaddingUnit;
    // Length Indicator
    private bool m_oldIsUsingLengthIndicator;
    private bool m_newIsUsingLengthIndicator;
    private bool m_oldIsUsingLengthBackground;
    private bool m_newIsUsingLengthBackground;
    private Color m_oldLengthBgColor;
    private Color m_newLengthBgColor;
    private bool m_oldIsUsingLengthBorder;
    private bool m_newIsUsingLengthBorder;
    private Color m_oldLengthBorderColor;
    private Color m_newLengthBorderColor;
    private int m_oldLengthBorderThickness;
    private int m_newLengthBorderThickness;
    private string m_oldLengthFontFamily;
    private string m_newLengthFontFamily;
    private FontStyle m_oldLengthFontStyle;
    private FontStyle m_newLengthFontStyle;
    private int m_oldLengthFontSize;
    private int m_newLengthFontSize;
    private Color m_oldLengthFontColor;
    private Color m_newLengthFontColor;

    /// <summary>
    /// The old values are read from styleData here, at construction, so the action must be built
    /// before the caller writes the new values into the style. If it were built afterwards, old and
    /// new would match and undo would change nothing. The item's own values are never read; its old
    /// set on undo comes from the global style.
    /// </summary>
    public Change_Ins_PageDesign_SizeGuideStyleAction(Ins_StyleData styleData, 
                                                     InstructionMaker.DataV2.SizeGuideItemData sizeGuideItemData,
                                                     bool newUseBGColor, Color newBGColor,
                                                     bool newUseBorder, Color newBordercolor, int newBorderThickness,
                                                     int newBorderRadius,
                                                     string newFontFamily, 
                                                     FontStyle newFontStyle, int newFontSize, Color newFontColor,
                                                     Vector4 newPadding, Vector2 newAssemblyMargin,
                                                     Ins_StyleHelper.LengthUnitT newPaddingUnit,
                                                     bool newUseLengthIndicator,
                                                     bool newUseLengthBGColor, Color newLengthBGColor,
                                                     bool newUseLengthBorder, Color newLengthBordercolor, int newLengthBorderThickness,
                                                     string newLengthFontFamily, 
                                                     FontStyle newLengthFontStyle, int newLengthFontSize, Color newLengthFontColor)
	{
		this.m_styleData = styleData;
        this.m_SizeGuideItemData = sizeGuideItemData;

        // Snapshot of the global style as it stands now. Both the global restore and the item copy
        // in undo use these values.
        m_oldIsUsingBackground = styleData.IsPartSizeGuideUseBgColor;
        m_oldBgColor = styleData.PartSizeGuideBgColor;
        m_oldIsUsingBorder = styleData.IsPartSizeGuideUseBorder;
        m_oldBorderColor = styleData.PartSizeGuideBorderColor;
        m_oldBorderThickness = styleData.PartSizeGuideBorderThickness;
        m_oldBorderRadius = styleData.PartSizeGuideBorderRadius;
        m_oldFontFamily = styleData.PartSizeGuideFontFamily;
        m_oldFontStyle = styleData.PartSizeGuideFontStyle;
        m_oldFontSize = styleData.PartSizeGuideFontSize;
        m_oldFontColor = styleData.PartSizeGuideFontColor;
        m_oldPaddingInMili = styleData.PartSizeGuidePaddingInMili;
        m_oldAssemblyMarginInMili = styleData.PartSizeGuideAssemblyMarginInMili;
        // PaddingUnit carries no size guide prefix on Ins_StyleData; it is captured here and
        // restored together with the size guide padding.
        m_oldPaddingUnit = styleData.PaddingUnit;

        m_oldIsUsingLengthIndicator = styleData.IsPartSizeGuideUseLengthIndicator;
        m_oldIsUsingLengthBackground = styleData.IsPartSizeGuideUseLengthBgColor;
        m_oldLengthBgColor = styleData.PartSizeGuideLengthBgColor;
        m_oldIsUsingLengthBorder = styleData.IsPartSizeGuideUseLengthBorder;
        m_oldLengthBorderColor = styleData.PartSizeGuideLengthBorderColor;
        m_oldLengthBorderThickness = styleData.PartSizeGuideLengthBorderThickness;
        m_oldLengthFontFamily = styleData.PartSizeGuideLengthFontFamily;
        m_oldLengthFontStyle = styleData.PartSizeGuideLengthFontStyle;
        m_oldLengthFontSize = styleData.PartSizeGuideLengthFontSize;
        m_oldLengthFontColor = styleData.PartSizeGuideLengthFontColor;


        // The new values are stored unchecked. No range is enforced on thickness, radius or font
        // size, so a zero or negative value passes straight into the style on redo.
        m_newIsUsingBackground = newUseBGColor;
        m_newBgColor = newBGColor;
        m_newIsUsingBorder = newUseBorder;
        m_newBorderColor = newBordercolor;
        m_newBorderThickness = newBorderThickness;
        m_newBorderRadius = newBorderRadius;
        m_newFontFamily = newFontFamily;
        m_newFontStyle = newFontStyle;
        m_newFontSize = newFontSize;
        m_newFontColor = newFontColor;
        m_NewPaddingInMili = newPadding;
        m_NewAssemblyMarginInMili = newAssemblyMargin;
        m_newPaddingUnit = newPaddingUnit;

        m_newIsUsingLengthIndicator = newUseLengthIndicator;
        m_newIsUsingLengthBackground = newUseLengthBGColor;
        m_newLengthBgColor = newLengthBGColor;
        m_newIsUsingLengthBorder = newUseLengthBorder;
        m_newLengthBorderColor = newLengthBordercolor;
        m_newLengthBorderThickness = newLengthBorderThickness;
        m_newLengthFontFamily = newLengthFontFamily;
        m_newLengthFontStyle = newLengthFontStyle;
        m_newLengthFontSize = newLengthFontSize;
        m_newLengthFontColor = newLengthFontColor;
    }

    /// <summary>
    /// Restores the previous look in three stages: run ApplyCurrentSelectingItemMeta, write the old
    /// set back into the global style, then give the item, if there is one, a private copy of the
    /// same old set.
    /// </summary>
    public override void undo()
    {
        // ApplyCurrentSelectingItemMeta runs only when an item was recorded; an edit of the global
        // style alone skips it.
        if( m_SizeGuideItemData != null ) 
        {
            ApplyCurrentSelectingItemMeta();
        }

        // Writes every old value back in the same order as the snapshot, so each property the
        // constructor read is restored.
        m_styleData.IsPartSizeGuideUseBgColor = m_oldIsUsingBackground;
        m_styleData.PartSizeGuideBgColor = m_oldBgColor;
        m_styleData.IsPartSizeGuideUseBorder = m_oldIsUsingBorder;
        m_styleData.PartSizeGuideBorderColor = m_oldBorderColor;
        m_styleData.PartSizeGuideBorderThickness = m_oldBorderThickness;
        m_styleData.PartSizeGuideBorderRadius = m_oldBorderRadius;
        m_styleData.PartSizeGuideFontFamily = m_oldFontFamily;
        m_styleData.PartSizeGuideFontStyle = m_oldFontStyle;
        m_styleData.PartSizeGuideFontSize = m_oldFontSize;
        m_styleData.PartSizeGuideFontColor = m_oldFontColor;
        m_styleData.PartSizeGuidePaddingInMili = m_oldPaddingInMili;
        m_styleData.PartSizeGuideAssemblyMarginInMili = m_oldAssemblyMarginInMili;
        m_styleData.PaddingUnit = m_oldPaddingUnit;

        // Length Indicator
        m_styleData.IsPartSizeGuideUseLengthIndicator = m_oldIsUsingLengthIndicator;
        m_styleData.IsPartSizeGuideUseLengthBgColor = m_oldIsUsingLengthBackground;
        m_styleData.PartSizeGuideLengthBgColor = m_oldLengthBgColor;
        m_styleData.IsPartSizeGuideUseLengthBorder = m_oldIsUsingLengthBorder;
        m_styleData.PartSizeGuideLengthBorderColor = m_oldLengthBorderColor;
        m_styleData.PartSizeGuideLengthBorderThickness = m_oldLengthBorderThickness;
        m_styleData.PartSizeGuideLengthFontFamily = m_oldLengthFontFamily;
        m_styleData.PartSizeGuideLengthFontStyle = m_oldLengthFontStyle;
        m_styleData.PartSizeGuideLengthFontSize = m_oldLengthFontSize;
        m_styleData.PartSizeGuideLengthFontColor = m_oldLengthFontColor;

        // With an item, undo detaches it from the global style and fills its own fields with the
        // values the global style had before the edit. Example: with an old border thickness of 1
        // and a new one of 3, after undo both the global style and the item hold 1, and the item
        // no longer follows the global style.
        if( m_SizeGuideItemData != null ) 
        {
            // The flag is cleared before the item fields are written; the fields below then hold
            // the item's own style.
            m_SizeGuideItemData.IsPartSizeGuideUseGlobalStyle = false;

            // Size Guide Item Meta Data Apply
            m_SizeGuideItemData.IsPartSizeGuideUseBackground = m_oldIsUsingBackground;
            m_SizeGuideItemData.PartSizeGuideBgColor = m_oldBgColor;
            m_SizeGuideItemData.IsPartSizeGuideUseBorder = m_oldIsUsingBorder;
            m_SizeGuideItemData.PartSizeGuideBorderColor = m_oldBorderColor;
            m_SizeGuideItemData.PartSizeGuideBorderThickness = m_oldBorderThickness;
            m_SizeGuideItemData.PartSizeGuideBorderRadius = m_oldBorderRadius;
            m_SizeGuideItemData.PartSizeGuideFontFamily = m_oldFontFamily;
            m_SizeGuideItemData.PartSizeGuideFontStyle = m_oldFontStyle;
            m_SizeGuideItemData.PartSizeGuideFontSize = m_oldFontSize;
            m_SizeGuideItemData.PartSizeGuideFontColor = m_oldFontColor;
            // The item names these fields InMm while the style names them InMili; the same Vector4
            // and Vector2 values are copied across unchanged.
            m_SizeGuideItemData.PartSizeGuidePaddingInMm = m_oldPaddingInMili;
            m_SizeGuideItemData.PartSizeGuideAssemblyMarginInMm = m_oldAssemblyMarginInMili;
            m_SizeGuideItemData.PaddingUnit = m_oldPaddingUnit;

            // Length Indicator
            m_SizeGuideItemData.IsPartSizeGuideUseLengthIndicator = m_oldIsUsingLengthIndicator;
            m_SizeGuideItemData.IsPartSizeGuideUseLengthBackground = m_oldIsUsingLengthBackground;
            m_SizeGuideItemData.PartSizeGuideLengthBgColor = m_oldLengthBgColor;
            m_SizeGuideItemData.IsPartSizeGuideUseLengthBorder = m_oldIsUsingLengthBorder;
            m_SizeGuideItemData.PartSizeGuideLengthBorderColor = m_oldLengthBorderColor;
            m_SizeGuideItemData.PartSizeGuideLengthBorderThickness = m_oldLengthBorderThickness;
            m_SizeGuideItemData.PartSizeGuideLengthFontFamily = m_oldLengthFontFamily;
            m_SizeGuideItemData.PartSizeGuideLengthFontStyle = m_oldLengthFontStyle;
            m_SizeGuideItemData.PartSizeGuideLengthFontSize = m_oldLengthFontSize;
            m_SizeGuideItemData.PartSizeGuideLengthFontColor = m_oldLengthFontColor;
        }
	}
	
	/// <summary>
	/// Reapplies the edit: ApplyCurrentSelectingItemMeta runs, the new set goes into the global
	/// style, then the item is pointed back at the global style.
	/// </summary>
	public override void redo()
    {
        if( m_SizeGuideItemData != null ) 
        {
            ApplyCurrentSelectingItemMeta();
        }

        // All new values go into the shared style only; the item receives none of them directly.
        m_styleData.IsPartSizeGuideUseBgColor = m_newIsUsingBackground;
        m_styleData.PartSizeGuideBgColor = m_newBgColor;
        m_styleData.IsPartSizeGuideUseBorder = m_newIsUsingBorder;
        m_styleData.PartSizeGuideBorderColor = m_newBorderColor;
        m_styleData.PartSizeGuideBorderThickness = m_newBorderThickness;
        m_styleData.PartSizeGuideBorderRadius = m_newBorderRadius;
        m_styleData.PartSizeGuideFontFamily = m_newFontFamily;
        m_styleData.PartSizeGuideFontStyle = m_newFontStyle;
        m_styleData.PartSizeGuideFontSize = m_newFontSize;
        m_styleData.PartSizeGuideFontColor = m_newFontColor;
        m_styleData.PartSizeGuidePaddingInMili = m_NewPaddingInMili;
        m_styleData.PartSizeGuideAssemblyMarginInMili = m_NewAssemblyMarginInMili;
        m_styleData.PaddingUnit = m_newPaddingUnit;

        // Length Indicator
        m_styleData.IsPartSizeGuideUseLengthIndicator = m_newIsUsingLengthIndicator;
        m_styleData.IsPartSizeGuideUseLengthBgColor = m_newIsUsingLengthBackground;
        m_styleData.PartSizeGuideLengthBgColor = m_newLengthBgColor;
        m_styleData.IsPartSizeGuideUseLengthBorder = m_newIsUsingLengthBorder;
        m_styleData.PartSizeGuideLengthBorderColor = m_newLengthBorderColor;
        m_styleData.PartSizeGuideLengthBorderThickness = m_newLengthBorderThickness;
        m_styleData.PartSizeGuideLengthFontFamily = m_newLengthFontFamily;
        m_styleData.PartSizeGuideLengthFontStyle = m_newLengthFontStyle;
        m_styleData.PartSizeGuideLengthFontSize = m_newLengthFontSize;
        m_styleData.PartSizeGuideLengthFontColor = m_newLengthFontColor;

        // Redo writes nothing into the item's own fields. Setting the flag to true makes the item
        // use the global style just written, and any per-item values left by an earlier undo stay
        // in place.
        if (m_SizeGuideItemData != null)
        {
            m_SizeGuideItemData.IsPartSizeGuideUseGlobalStyle = true;
        }
    }
}
