/*
 * Records a batch of style settings for a set of BOM items so they can be undone and redone as one
 * step. The constructor takes the current values of the first item as the old state and keeps the
 * passed-in values as the new state. It writes nothing to the items itself. undo and redo each
 * call ApplyCurrentSelectingItemMeta first, then assign the old or new values to every item in the
 * list, one property at a time. Both methods write the same set of properties, so a property added
 * to one must also be added to the other, to the field pairs and to the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Ins_PageDesign_BOMItemAction
/// </summary>
public class Change_Ins_PageDesign_BOMItemAction : Ins_PageDesign_UndoAction
{
    #region feilds
    /// <summary>
    /// Held by reference, not copied, so items the caller adds to or removes from this list after
    /// construction are also affected by undo and redo.
    /// </summary>
    List<Ins_BOMItemData> m_itemDataList;
    // bool
    bool m_oldIsShowAsRows;
    bool m_newIsShowAsRows;

    Ins_BOMItemData.OrderT m_oldOrderType;
    Ins_BOMItemData.OrderT m_newOrderType;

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

    float m_oldItemScale;
    float m_newItemScale;

    /// <summary>
    /// Marked readonly unlike the other old/new fields, but every field in this class is assigned
    /// only in the constructor, so none of the captured values change between undo and redo.
    /// </summary>
    readonly bool _oldEnableLargeBrickScale;
    readonly bool _newEnableLargeBrickScale;
    readonly float _oldLargeBrickScale;
    readonly float _newLargeBrickScale;

    readonly bool _oldEnableLargeBrickSeparatePage;
    readonly bool _newEnableLargeBrickSeparatePage;

    Ins_BOMItemData.IdStyleT m_oldIdStyle;
    Ins_BOMItemData.IdStyleT m_newIdStyle;

    string m_oldFontFamily;
    string m_newFontFamily;
    FontStyle m_oldFontStyle;
    FontStyle m_newFontStyle;
    int m_oldFontSize;
    int m_newFontSize;
    Color m_oldFontColor;
    Color m_newFontColor;
    /// <summary>
    /// Vector4 and Color are value types, so these fields hold copies; later edits to the item do
    /// not change the captured values.
    /// </summary>
    Vector4 m_oldPaddingInMili;
    Vector4 m_newPaddingInMili;




    Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
    Ins_StyleHelper.LengthUnitT m_newPaddingUnit;
    /// <summary>
    /// Only the margin vector is captured for margins; no separate margin unit is stored, unlike
    /// padding.
    /// </summary>
    Vector4 m_oldMarginInMili;
    Vector4 m_newMarginInMili;
    #endregion

    #region construct/destruct
    public Change_Ins_PageDesign_BOMItemAction(List<Ins_BOMItemData> bomDataList
        , bool newIsShowAsRows, Ins_BOMItemData.OrderT newOrder
        , bool newUseBGColor, Color newBGColor
        , bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius
        , float newScale
        , bool newEnableLargeBrickScale, float newLargeBrickScale
        , bool newEnableLargeBrickSeparatePage
        , Ins_BOMItemData.IdStyleT newIdStyle
        , string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor
        , Vector4 newPadding, Ins_StyleHelper.LengthUnitT newPaddingUnit, Vector4 newMargin)
    {
        // Only the first item is read. First() throws InvalidOperationException on an empty list,
        // and every other item's old state is taken to equal the first's. For example, with two
        // items whose FontSize is 10 and 12, undo sets both to 10.
        var itemData = bomDataList.First();

        m_itemDataList = bomDataList;
        m_oldIsShowAsRows = itemData.IsShownAsRow;
        m_oldOrderType = itemData.OrderType;

        m_oldIsUsingBackground = itemData.IsUseBackground;
        m_oldBgColor = itemData.BackgroundColor;

        m_oldIsUsingBorder = itemData.IsUseBorder;
        m_oldBorderColor = itemData.BorderColor;
        m_oldBorderThickness = itemData.BorderThickness;
        m_oldBorderRadius = itemData.BorderRadius;

        m_oldItemScale = itemData.ItemScale;

        this._oldEnableLargeBrickScale = itemData.EnableLargeBrickScale;
        this._oldLargeBrickScale = itemData.LargeBrickScale;
        this._oldEnableLargeBrickSeparatePage = itemData.EnableLargeBrickSeparatePage;

        m_oldIdStyle = itemData.IdStyle;

        m_oldFontFamily = itemData.FontFamilty;
        m_oldFontStyle = itemData.FontStyle;
        m_oldFontSize = itemData.FontSize;
        m_oldFontColor = itemData.FontColor;
        m_oldPaddingInMili = itemData.PaddingInMili;
        m_oldPaddingUnit = itemData.PaddingUnit;
        m_oldMarginInMili = itemData.MarginInMili;

        // new data
        m_newIsShowAsRows = newIsShowAsRows;
        m_newOrderType = newOrder;

        m_newIsUsingBackground = newUseBGColor;
        m_newBgColor = newBGColor;

        m_newIsUsingBorder = newUseBorder;
        m_newBorderColor = newBordercolor;
        m_newBorderThickness = newBorderThickness;
        m_newBorderRadius = newBorderRadius;

        m_newItemScale = newScale;

        this._newEnableLargeBrickScale = newEnableLargeBrickScale;
        this._newLargeBrickScale = newLargeBrickScale;
        this._newEnableLargeBrickSeparatePage = newEnableLargeBrickSeparatePage;

        m_newIdStyle = newIdStyle;

        m_newFontFamily = newFontFamily;
        m_newFontStyle = newFontStyle;
        m_newFontSize = newFontSize;
        m_newFontColor = newFontColor;
        m_newPaddingInMili = newPadding;
        m_newPaddingUnit = newPaddingUnit;
        m_newMarginInMili = newMargin;
    }

    #endregion

    #region public functions

    #endregion

    #region private functions
    #endregion

    #region Ins_PageDesign_UndoAction

    /// <summary>
    /// Restores the values captured in the constructor. ApplyCurrentSelectingItemMeta runs before
    /// any item is touched, in the same order as in redo.
    /// </summary>
    public override void undo()
    {
        /// 为了解决一个bug， 如果angle sliding时切换了选中的零件， 会导致undo事在数据上仍然应用到原零件上
        ApplyCurrentSelectingItemMeta();


        // Every item receives the same values, namely those read from the first item at
        // construction.
        foreach (var data in m_itemDataList)
        {
            data.IsShownAsRow = m_oldIsShowAsRows;
            data.OrderType = m_oldOrderType;

            data.IsUseBackground = m_oldIsUsingBackground;
            data.BackgroundColor = m_oldBgColor;

            data.IsUseBorder = m_oldIsUsingBorder;
            data.BorderColor = m_oldBorderColor;
            data.BorderThickness = m_oldBorderThickness;
            data.BorderRadius = m_oldBorderRadius;

            data.ItemScale = m_oldItemScale;

            data.EnableLargeBrickScale = this._oldEnableLargeBrickScale;
            data.LargeBrickScale = this._oldLargeBrickScale;
            data.EnableLargeBrickSeparatePage = this._oldEnableLargeBrickSeparatePage;

            data.IdStyle = m_oldIdStyle;

            data.FontFamilty = m_oldFontFamily;
            data.FontStyle = m_oldFontStyle;
            data.FontSize = m_oldFontSize;
            data.FontColor = m_oldFontColor;
            data.PaddingInMili = m_oldPaddingInMili;
            data.PaddingUnit = m_oldPaddingUnit;
            data.MarginInMili = m_oldMarginInMili;

        }

    }
    /// <summary>
    /// Writes the constructor's new values to every item. This is the only place they are written,
    /// so the change reaches the data only once redo has run.
    /// </summary>
    public override void redo()
    {
        /// 为了解决一个bug， 如果angle sliding时切换了选中的零件， 会导致redo事在数据上仍然应用到原零件上
        ApplyCurrentSelectingItemMeta();

        // Same properties as undo, in the same order, so both directions touch exactly the same
        // set.
        foreach (var data in m_itemDataList)
        {
            data.IsShownAsRow = m_newIsShowAsRows;
            data.OrderType = m_newOrderType;

            data.IsUseBackground = m_newIsUsingBackground;
            data.BackgroundColor = m_newBgColor;

            data.IsUseBorder = m_newIsUsingBorder;
            data.BorderColor = m_newBorderColor;
            data.BorderThickness = m_newBorderThickness;
            data.BorderRadius = m_newBorderRadius;

            data.ItemScale = m_newItemScale;

            data.EnableLargeBrickScale = this._newEnableLargeBrickScale;
            data.LargeBrickScale = this._newLargeBrickScale;
            data.EnableLargeBrickSeparatePage = this._newEnableLargeBrickSeparatePage;

            data.IdStyle = m_newIdStyle;
            data.FontFamilty = m_newFontFamily;
            data.FontStyle = m_newFontStyle;
            data.FontSize = m_newFontSize;
            data.FontColor = m_newFontColor;
            data.PaddingInMili = m_newPaddingInMili;
            data.PaddingUnit = m_newPaddingUnit;
            data.MarginInMili = m_newMarginInMili;

        }
    }

    #endregion
}
