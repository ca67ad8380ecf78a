/*
 * Records an insertion, removal or replacement of page items in the loaded file's page list at a
 * given start index. undo and redo each look up the Ins data of the currently loaded file. They
 * call ChangePageDataList with the two lists in opposite order, so each reverses the other.
 */
using System.Collections.Generic;

/// <summary>
/// Change_Ins_PageDesign_ChangePageDataListAction
/// </summary>
public class Change_Ins_PageDesign_ChangePageDataListAction : Ins_PageDesign_UndoAction
{

    #region fields
    List<Ins_PageItemData> m_removedPageItemData;
    /// <summary>
    /// Both lists are held by reference, so later changes the caller makes to them alter what undo
    /// and redo apply.
    /// </summary>
    List<Ins_PageItemData> m_addedPageItemData;

    int m_startIndex;
    #endregion

    #region construct/destruct
    public Change_Ins_PageDesign_ChangePageDataListAction(int startIndex, List<Ins_PageItemData> removingPageItemData
        , List<Ins_PageItemData> addingPageItemData)
    {
        m_startIndex = startIndex;
        m_removedPageItemData = removingPageItemData;
        m_addedPageItemData = addingPageItemData;
    }

    #endregion

    #region public functions

    #endregion

    #region private functions
    #endregion

    #region Ins_PageDesign_UndoAction

    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();

        // The Ins data is looked up on each call rather than stored, so the action targets
        // whichever file is loaded at that moment. If the loaded file has no Ins data, an error is
        // logged and nothing changes.
        if (!Script.LDrawFiles.LDrawExtension.TryGetInsData(Script.Services.LoadedFileService.Instance.LoadedFile, out var insData))
        {
            UnityEngine.Debug.LogError("Loaded file does not contain Ins data.");
            return;
        }

        insData.ChangePageDataList(m_startIndex, m_addedPageItemData, m_removedPageItemData, true);

       
    }
    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();

        if (!Script.LDrawFiles.LDrawExtension.TryGetInsData(Script.Services.LoadedFileService.Instance.LoadedFile, out var insData))
        {
            UnityEngine.Debug.LogError("Loaded file does not contain Ins data.");
            return;
        }

        insData.ChangePageDataList(m_startIndex, m_removedPageItemData, m_addedPageItemData, true);

        
    }

    
    #endregion
}
