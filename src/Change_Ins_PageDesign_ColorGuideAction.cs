/*
 * Records one edit of a color-guide item's own appearance so it can be undone and redone. The
 * constructor snapshots the item's current background, border, font, padding, margin, padding
 * unit, content rectangle and global-style flag as the old state, and stores the caller's values
 * as the new state. undo writes the old snapshot back onto the same item and redo writes the new
 * one, each after calling the base class's ApplyCurrentSelectingItemMeta. The constructor has to
 * run before the new values reach the item; if the item already holds them, old and new are equal
 * and undo changes nothing.
 */
using UnityEngine;

public class Change_Ins_PageDesign_ColorGuideAction : Ins_PageDesign_UndoAction
{
    /// <summary>
    /// The one item that both undo and redo write to; it is held as a reference, not copied.
    /// </summary>
    Ins_ColorGuideItemData m_ColorGuideItemData;
    bool m_oldGlobalStyle;
    bool m_newGlobalStyle;

    Rect m_oldRect;
    Rect m_newRect;
    bool m_oldIsUsingBackground;
    bool m_newIsUsingBackground;

    Color m_oldBgColor;
    Color m_newBgColor;

    bool m_oldIsUsingBorder;
    bool m_newIsUsingBorder;

    Color m_oldBorderColor;
    Color m_newBorderColor;

    int m_oldBorderThickness;
    int m_newBorderThickness;

    int m_oldBorderRadius;
    int m_newBorderRadius;

    bool m_oldIsShowColorName;
    bool m_newIsShowColorName;

    string m_oldFontFamily;
    string m_newFontFamily;

    FontStyle m_oldFontStyle;
    FontStyle m_newFontStyle;

    int m_oldFontSize;
    int m_newFontSize;

    Color m_oldFontColor;
    Color m_newFontColor;

    /// <summary>
    /// These zero initialisers are always overwritten, because the constructor assigns both padding
    /// fields and both margin fields.
    /// </summary>
    Vector4 m_oldPaddingInMili = new Vector4(0, 0, 0, 0);
    Vector4 m_NewPaddingInMili = new Vector4(0, 0, 0, 0);

    Vector2 m_oldAssemblyMarginInMili = new Vector2(0, 0);
    Vector2 m_NewAssemblyMarginInMili = new Vector2(0, 0);

    /// <summary>
    /// The padding unit is restored together with the padding and margin values in both undo and
    /// redo.
    /// </summary>
    Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
    Ins_StyleHelper.LengthUnitT m_newPaddingUnit;

    public Change_Ins_PageDesign_ColorGuideAction(Ins_ColorGuideItemData itemData, bool newUseGlobalStyle, Rect newRect, bool newUseBGColor, Color newBGColor,
        bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius,
        bool newIsShowColorName, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor,
        Vector4 newPadding, Vector2 newAssemblyMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit)
    {
        // Old values are read from the item here, at construction, not at the first redo. Color,
        // Rect and the vectors are structs, so these are copies that later edits to the item
        // cannot change.
        m_ColorGuideItemData = itemData;
        m_oldGlobalStyle = itemData.IsPartColorGuideUseGlobalStyle;
        m_oldRect = itemData.ContentRect;

        m_oldIsUsingBackground = itemData.IsPartColorGuideUseBackground;
        m_oldBgColor = itemData.PartColorGuideBgColor;

        m_oldIsUsingBorder = itemData.IsPartColorGuideUseBorder;
        m_oldBorderColor = itemData.PartColorGuideBorderColor;
        m_oldBorderThickness = itemData.PartColorGuideBorderThickness;
        m_oldBorderRadius = itemData.PartColorGuideBorderRadius;

        m_oldIsShowColorName = itemData.IsShowColorName;
        m_oldFontFamily = itemData.PartColorGuideFontFamily;
        m_oldFontStyle = itemData.PartColorGuideFontStyle;
        m_oldFontSize = itemData.PartColorGuideFontSize;
        m_oldFontColor = itemData.PartColorGuideFontColor;

        m_oldPaddingInMili = itemData.PartColorGuidePaddingInMili;
        m_oldAssemblyMarginInMili = itemData.PartColorGuideAssemblyMarginInMili;
        m_oldPaddingUnit = itemData.PaddingUnit;

        // New values come straight from the arguments and are not checked, so redo writes any
        // size, thickness or radius exactly as it was passed.
        m_newGlobalStyle = newUseGlobalStyle;
        m_newRect = newRect;

        m_newIsUsingBackground = newUseBGColor;
        m_newBgColor = newBGColor;

        m_newIsUsingBorder = newUseBorder;
        m_newBorderColor = newBordercolor;
        m_newBorderThickness = newBorderThickness;
        m_newBorderRadius = newBorderRadius;

        m_newIsShowColorName = newIsShowColorName;
        m_newFontFamily = newFontFamily;
        m_newFontStyle = newFontStyle;
        m_newFontSize = newFontSize;
        m_newFontColor = newFontColor;

        m_NewPaddingInMili = newPadding;
        m_NewAssemblyMarginInMili = newAssemblyMargin;
        m_newPaddingUnit = newPaddingUnit;
    }

    /// <summary>
    /// Restores all sixteen recorded properties, including ContentRect, so a position or size
    /// change made along with the style edit is reverted in the same step.
    /// </summary>
    public override void undo()
    {
        // Runs before any field is written, in both undo and redo.
        ApplyCurrentSelectingItemMeta();

        m_ColorGuideItemData.IsPartColorGuideUseBackground = m_oldIsUsingBackground;
        m_ColorGuideItemData.ContentRect = m_oldRect;
        m_ColorGuideItemData.PartColorGuideBgColor = m_oldBgColor;
        m_ColorGuideItemData.IsPartColorGuideUseBorder = m_oldIsUsingBorder;
        m_ColorGuideItemData.PartColorGuideBorderColor = m_oldBorderColor;
        m_ColorGuideItemData.PartColorGuideBorderThickness = m_oldBorderThickness;
        m_ColorGuideItemData.PartColorGuideBorderRadius = m_oldBorderRadius;
        m_ColorGuideItemData.IsShowColorName = m_oldIsShowColorName;
        m_ColorGuideItemData.PartColorGuideFontFamily = m_oldFontFamily;
        m_ColorGuideItemData.PartColorGuideFontStyle = m_oldFontStyle;
        m_ColorGuideItemData.PartColorGuideFontSize = m_oldFontSize;
        m_ColorGuideItemData.PartColorGuideFontColor = m_oldFontColor;
        m_ColorGuideItemData.PartColorGuidePaddingInMili = m_oldPaddingInMili;
        m_ColorGuideItemData.PartColorGuideAssemblyMarginInMili = m_oldAssemblyMarginInMili;
        m_ColorGuideItemData.PaddingUnit = m_oldPaddingUnit;

        // This flag is written after every other field in both undo and redo, so the item's other
        // fields already hold the restored values when the flag changes.
        m_ColorGuideItemData.IsPartColorGuideUseGlobalStyle = m_oldGlobalStyle;
    }

    /// <summary>
    /// Writes the same sixteen properties as undo, in the same order, using the new values captured
    /// in the constructor.
    /// </summary>
    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();

        m_ColorGuideItemData.IsPartColorGuideUseBackground = m_newIsUsingBackground;
        m_ColorGuideItemData.ContentRect = m_newRect;
        m_ColorGuideItemData.PartColorGuideBgColor = m_newBgColor;
        m_ColorGuideItemData.IsPartColorGuideUseBorder = m_newIsUsingBorder;
        m_ColorGuideItemData.PartColorGuideBorderColor = m_newBorderColor;
        m_ColorGuideItemData.PartColorGuideBorderThickness = m_newBorderThickness;
        m_ColorGuideItemData.PartColorGuideBorderRadius = m_newBorderRadius;

        m_ColorGuideItemData.IsShowColorName = m_newIsShowColorName;
        m_ColorGuideItemData.PartColorGuideFontFamily = m_newFontFamily;
        m_ColorGuideItemData.PartColorGuideFontStyle = m_newFontStyle;
        m_ColorGuideItemData.PartColorGuideFontSize = m_newFontSize;
        m_ColorGuideItemData.PartColorGuideFontColor = m_newFontColor;

        m_ColorGuideItemData.PartColorGuidePaddingInMili = m_NewPaddingInMili;
        m_ColorGuideItemData.PartColorGuideAssemblyMarginInMili = m_NewAssemblyMarginInMili;
        m_ColorGuideItemData.PaddingUnit = m_newPaddingUnit;

        m_ColorGuideItemData.IsPartColorGuideUseGlobalStyle = m_newGlobalStyle;
    }
}
