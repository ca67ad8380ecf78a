/*
 * Records an edit of the shared color-guide style held in an Ins_StyleData, optionally tied to one
 * color-guide item. The constructor snapshots the style's background, border, font, padding,
 * margin and padding-unit values and stores the caller's new ones. undo and redo write the
 * matching set back onto the style. When an item was given, redo switches the item to the global
 * style, while undo switches it off and copies the old style values onto the item itself. Without
 * an item, only the style object changes and ApplyCurrentSelectingItemMeta is never called.
 */
using UnityEngine;

public class Change_Ins_PageDesign_ColorGuideStyleAction : Ins_PageDesign_UndoAction
{
    Ins_StyleData m_styleData;

    // 由于支持个体样式调整，可能会有item参与
    Ins_ColorGuideItemData m_ColorGuideItemData = null;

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

    string m_oldFontFamily;
    string m_newFontFamily;

    FontStyle m_oldFontStyle;
    FontStyle m_newFontStyle;

    int m_oldFontSize;
    int m_newFontSize;

    Color m_oldFontColor;
    Color m_newFontColor;

    Vector4 m_oldPaddingInMili = new Vector4(0, 0, 0, 0);
    Vector4 m_NewPaddingInMili = new Vector4(0, 0, 0, 0);

    Vector2 m_oldAssemblyMarginInMili = new Vector2(0, 0);
    Vector2 m_NewAssemblyMarginInMili = new Vector2(0, 0);

    Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
    Ins_StyleHelper.LengthUnitT m_newPaddingUnit;

    public Change_Ins_PageDesign_ColorGuideStyleAction(Ins_StyleData styleData, Ins_ColorGuideItemData sizeGuideItemData,
        bool newUseBGColor, Color newBGColor,
        bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius,
        string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor,
        Vector4 newPadding, Vector2 newAssemblyMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit)
    {
        m_styleData = styleData;
        // sizeGuideItemData may be null. The constructor never reads the item, so every old value
        // comes from the style alone.
        m_ColorGuideItemData = sizeGuideItemData;

        // Old values are taken from the style, not from the item; the Color and vector fields are
        // struct copies.
        m_oldIsUsingBackground = styleData.IsPartColorGuideUseBgColor;
        m_oldBgColor = styleData.PartColorGuideBgColor;

        m_oldIsUsingBorder = styleData.IsPartColorGuideUseBorder;
        m_oldBorderColor = styleData.PartColorGuideBorderColor;
        m_oldBorderThickness = styleData.PartColorGuideBorderThickness;
        m_oldBorderRadius = styleData.PartColorGuideBorderRadius;

        m_oldFontFamily = styleData.PartColorGuideFontFamily;
        m_oldFontStyle = styleData.PartColorGuideFontStyle;
        m_oldFontSize = styleData.PartColorGuideFontSize;
        m_oldFontColor = styleData.PartColorGuideFontColor;

        m_oldPaddingInMili = styleData.PartColorGuidePaddingInMili;
        m_oldAssemblyMarginInMili = styleData.PartColorGuideAssemblyMarginInMili;
        m_oldPaddingUnit = styleData.PaddingUnit;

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
    }

    /// <summary>
    /// Style fields are written first, and then the item, if present, receives the same old values
    /// just restored on the style.
    /// </summary>
    public override void undo()
    {
        // The base call runs only when an item is involved; a style-only edit skips it.
        if (m_ColorGuideItemData != null)
        {
            ApplyCurrentSelectingItemMeta();
        }

        m_styleData.IsPartColorGuideUseBgColor = m_oldIsUsingBackground;
        m_styleData.PartColorGuideBgColor = m_oldBgColor;
        m_styleData.IsPartColorGuideUseBorder = m_oldIsUsingBorder;
        m_styleData.PartColorGuideBorderColor = m_oldBorderColor;
        m_styleData.PartColorGuideBorderThickness = m_oldBorderThickness;
        m_styleData.PartColorGuideBorderRadius = m_oldBorderRadius;

        m_styleData.PartColorGuideFontFamily = m_oldFontFamily;
        m_styleData.PartColorGuideFontStyle = m_oldFontStyle;
        m_styleData.PartColorGuideFontSize = m_oldFontSize;
        m_styleData.PartColorGuideFontColor = m_oldFontColor;

        m_styleData.PartColorGuidePaddingInMili = m_oldPaddingInMili;
        m_styleData.PartColorGuideAssemblyMarginInMili = m_oldAssemblyMarginInMili;
        m_styleData.PaddingUnit = m_oldPaddingUnit;

        // Undo does not bring back the item's own earlier settings or flag. It always sets the
        // flag to false and gives the item the old style values, whatever the item held before the
        // edit.
        if (m_ColorGuideItemData != null)
        {
            m_ColorGuideItemData.IsPartColorGuideUseGlobalStyle = false;

            m_ColorGuideItemData.IsPartColorGuideUseBackground = m_oldIsUsingBackground;
            m_ColorGuideItemData.PartColorGuideBgColor = m_oldBgColor;
            m_ColorGuideItemData.IsPartColorGuideUseBorder = m_oldIsUsingBorder;
            m_ColorGuideItemData.PartColorGuideBorderColor = m_oldBorderColor;
            m_ColorGuideItemData.PartColorGuideBorderThickness = m_oldBorderThickness;
            m_ColorGuideItemData.PartColorGuideBorderRadius = m_oldBorderRadius;

            m_ColorGuideItemData.PartColorGuideFontFamily = m_oldFontFamily;
            m_ColorGuideItemData.PartColorGuideFontStyle = m_oldFontStyle;
            m_ColorGuideItemData.PartColorGuideFontSize = m_oldFontSize;
            m_ColorGuideItemData.PartColorGuideFontColor = m_oldFontColor;

            m_ColorGuideItemData.PartColorGuidePaddingInMili = m_oldPaddingInMili;
            m_ColorGuideItemData.PartColorGuideAssemblyMarginInMili = m_oldAssemblyMarginInMili;
            m_ColorGuideItemData.PaddingUnit = m_oldPaddingUnit;
        }
    }

    /// <summary>
    /// Mirrors undo for the style fields, writing the new values captured in the constructor.
    /// </summary>
    public override void redo()
    {
        if (m_ColorGuideItemData != null)
        {
            ApplyCurrentSelectingItemMeta();
        }

        m_styleData.IsPartColorGuideUseBgColor = m_newIsUsingBackground;
        m_styleData.PartColorGuideBgColor = m_newBgColor;
        m_styleData.IsPartColorGuideUseBorder = m_newIsUsingBorder;
        m_styleData.PartColorGuideBorderColor = m_newBorderColor;
        m_styleData.PartColorGuideBorderThickness = m_newBorderThickness;
        m_styleData.PartColorGuideBorderRadius = m_newBorderRadius;

        m_styleData.PartColorGuideFontFamily = m_newFontFamily;
        m_styleData.PartColorGuideFontStyle = m_newFontStyle;
        m_styleData.PartColorGuideFontSize = m_newFontSize;
        m_styleData.PartColorGuideFontColor = m_newFontColor;

        m_styleData.PartColorGuidePaddingInMili = m_NewPaddingInMili;
        m_styleData.PartColorGuideAssemblyMarginInMili = m_NewAssemblyMarginInMili;
        m_styleData.PaddingUnit = m_newPaddingUnit;

        // Redo only turns the flag on; the item's own fields keep whatever undo last wrote to
        // them.
        if (m_ColorGuideItemData != null)
        {
            m_ColorGuideItemData.IsPartColorGuideUseGlobalStyle = true;
        }
    }
}
