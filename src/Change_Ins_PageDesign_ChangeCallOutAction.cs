using System.Collections.Generic;

/// <summary>
/// Ins_PageDesign_ChangeCallOutStyle(Current used only for Convert to step action)
/// </summary>
public class Change_Ins_PageDesign_ChangeCallOutAction : Ins_PageDesign_UndoAction
{
    #region fields
    /// <summary>
    /// These lists are kept by reference. Undo and redo swap their roles when passed to
    /// ChangePageDataList at the same start index.
    /// </summary>
    readonly List<Ins_PageItemData> _removedPageItemData;
    readonly List<Ins_PageItemData> _addedPageItemData;
    readonly CallOutItemData _callOutItemData;

    readonly int _startIndex;

    readonly bool _isActionForConvertingIntoSteps;
    #endregion

    #region construct/destruct

    public Change_Ins_PageDesign_ChangeCallOutAction(int startIndex,
        List<Ins_PageItemData> removingPageItemData,
        List<Ins_PageItemData> addingPageItemData, CallOutItemData callOutItemData, bool isActionForConvertingIntoSteps)
    {
        _startIndex = startIndex;
        _removedPageItemData = removingPageItemData;
        _addedPageItemData =addingPageItemData;
        _callOutItemData = callOutItemData;
        _isActionForConvertingIntoSteps = isActionForConvertingIntoSteps;
    }
    #endregion

    #region public functions

    #endregion

    #region private functions
    #endregion


    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();

        // If the loaded file has no instruction data, an error is logged and nothing is changed,
        // including the callout collection.
        if (!Script.LDrawFiles.LDrawExtension.TryGetInsData(Script.Services.LoadedFileService.Instance.LoadedFile, out var insData))
        {
            UnityEngine.Debug.LogError("Loaded file does not contain Ins data.");
            return;
        }

        // Undo passes the added pages as the ones to take out and the removed pages as the ones to
        // put back.
        insData.ChangePageDataList(_startIndex, _addedPageItemData, _removedPageItemData, true);

        // The flag says which way the callout moves. Converting to steps removes the callout on
        // redo and brings it back on undo, and otherwise the opposite happens.
        if (_isActionForConvertingIntoSteps)
        {
            // when action undo only add removed callout back to data collection
            insData.CallOutCollectionData.AddItemData(_callOutItemData.TargetPartUID,_callOutItemData);
        }
        else
        {
            // when action undo only remove added callout from data collection
            insData.CallOutCollectionData.RemoveItemData(_callOutItemData.TargetPartUID);
        }
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();

        if (!Script.LDrawFiles.LDrawExtension.TryGetInsData(Script.Services.LoadedFileService.Instance.LoadedFile, out var insData))
        {
            UnityEngine.Debug.LogError("Loaded file does not contain Ins data.");
            return;
        }

        // Redo swaps the lists back from undo, so the pages and the callout collection change
        // together in one action.
        insData.ChangePageDataList(_startIndex, _removedPageItemData, _addedPageItemData, true);

        if (_isActionForConvertingIntoSteps)
        {
            // when action redo remove callout from data collection,after there  add new step item
            insData.CallOutCollectionData.RemoveItemData(_callOutItemData.TargetPartUID);
        }
        else
        {
            // when action redo add new callout to data collection,after remove added step item
            insData.CallOutCollectionData.AddItemData(_callOutItemData.TargetPartUID, _callOutItemData);
        }
    }
}
