/*
 * Undoable addition or removal of a content item under a parent identified by a Guid, done through
 * the content-item collection of an Ins_InsData. When _isForAddition is true, redo adds the item
 * and undo removes it; when it is false, the two directions swap. Each call first runs
 * ApplyCurrentSelectingItemMeta, and both collection calls receive the same item reference and the
 * literal true.
 */
using Script.InstructionMaker.DataV2;
using System;

public class Change_Ins_PageDesign_ContentItem_AddDeleteActionNew : Ins_PageDesign_UndoAction
{
    Ins_InsData _insData;

    IContentItemData _itemData;
    Guid _parentGUID;

    bool _isForAddition;

    public Change_Ins_PageDesign_ContentItem_AddDeleteActionNew(Ins_InsData insData, System.Guid parentGuid, IContentItemData contentData, bool isForAddition)
    {
        _insData = insData;
        _parentGUID = parentGuid;
        _itemData = contentData;
        _isForAddition = isForAddition;
    }

    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();
        if (_isForAddition)
        {
            _insData.ContentItemCollectionData.RemoveContentItem(_parentGUID, _itemData, true);
        }
        else
        {
            _insData.ContentItemCollectionData.AddToContentItems(_parentGUID, _itemData, true);
        }
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        if (_isForAddition)
        {
            _insData.ContentItemCollectionData.AddToContentItems(_parentGUID, _itemData, true);
        }
        else
        {
            _insData.ContentItemCollectionData.RemoveContentItem(_parentGUID, _itemData, true);
        }
    }
}
