/*
 * Records a move or resize of one BOM item's content rectangle together with its custom-rectangle
 * flag. The constructor reads the item's current rectangle and flag as the old state. undo and
 * redo call ApplyCurrentSelectingItemMeta, then write the old or new pair back to the same item.
 */
using UnityEngine;

/// <summary>
/// Ins_PageDesign_BOM_ContentTranslationAction
/// </summary>
public class Change_Ins_PageDesign_BOMItem_TranslationAction : Ins_PageDesign_UndoAction
{
    #region feilds
    Ins_BOMItemData _itemData;

    bool _newIsUsingCustomizedRect;
    Rect _newRect;

    bool _oldIsUsingCustomizedRect;
    /// <summary>
    /// Rect is a value type, so this is a copy taken at construction; later edits to the item do
    /// not alter it.
    /// </summary>
    Rect _oldRect;
    #endregion

    #region construct/destruct
    public Change_Ins_PageDesign_BOMItem_TranslationAction(Ins_BOMItemData itemData, Rect newRect, bool newIsUsingCustomizedRect)
    {
        _itemData = itemData;

        _oldRect = itemData.ContentRect;
        _oldIsUsingCustomizedRect = itemData.IsUsingCustomizedContentRect;
        _newRect = newRect;
        _newIsUsingCustomizedRect = newIsUsingCustomizedRect;
    }

    #endregion

    #region public functions

    #endregion

    #region private functions
    #endregion

    #region Ins_PageDesign_UndoAction

    public override void undo()
    {
        /// 为了解决一个bug， 如果angle sliding时切换了选中的零件， 会导致undo事在数据上仍然应用到原零件上
        ApplyCurrentSelectingItemMeta();


        // The rectangle and the flag are always written as a pair, rectangle first, in both
        // directions.
        _itemData.ContentRect = _oldRect;
        _itemData.IsUsingCustomizedContentRect = _oldIsUsingCustomizedRect;

        
    }
    public override void redo()
    {
        /// 为了解决一个bug， 如果angle sliding时切换了选中的零件， 会导致redo事在数据上仍然应用到原零件上
        ApplyCurrentSelectingItemMeta();

        _itemData.ContentRect = _newRect;
        _itemData.IsUsingCustomizedContentRect = _newIsUsingCustomizedRect;
    }

    #endregion
}
