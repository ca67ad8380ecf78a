/*
 * Records the deletion of a run of pages together with their content items. The constructor copies
 * the page list and, for each page, its current content item list, so later changes to those lists
 * do not alter what undo restores. Redo removes each page and its content items. Undo reinserts
 * the pages one after another from the first index and adds each page's content items back under
 * its GUID. Both restore the saved selection first and refresh the page-card lists at the end.
 */
using System.Collections.Generic;
using Script.InstructionMaker.DataV2;


public class Ins_PageDesign_DeletePagesAction: Ins_PageDesign_UndoAction
{
    private readonly Ins_InsData _parentInsData;
    
    private readonly int          _firstPageIndex;
    private readonly List<Ins_PageItemData> _sortedPageItemDataList;

    private readonly Dictionary<Ins_PageItemData, List<IContentItemData>>
        _pageItemToContentItemDataListDic;
    
    public Ins_PageDesign_DeletePagesAction(Ins_InsData parentInsData, List<Ins_PageItemData> sortedPageItemList, int firstPageIndex)
    {
        _parentInsData = parentInsData;
        _sortedPageItemDataList = new List<Ins_PageItemData>(sortedPageItemList);
        _firstPageIndex = firstPageIndex;
        _pageItemToContentItemDataListDic = new Dictionary<Ins_PageItemData, List<IContentItemData>>();

        foreach (var pageItem in sortedPageItemList)
        {
            var contentItemList = new List<IContentItemData>(pageItem.ContentItemDataList);
            // A page listed twice makes Dictionary.Add throw here.
            _pageItemToContentItemDataListDic.Add(pageItem, contentItemList);
        }
    }
    
    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();

        for (int i = 0; i < _sortedPageItemDataList.Count; ++i)
        {
            var pageItem = _sortedPageItemDataList[i];
            // Pages go back at consecutive indexes from _firstPageIndex, so the list order decides
            // the page order. For example, index 3 with three pages fills 3, 4 and 5.
            _parentInsData.InsertPage(_firstPageIndex + i, pageItem);

            foreach (var contentItemData in _pageItemToContentItemDataListDic[pageItem])
            {
                _parentInsData.ContentItemCollectionData.AddToContentItems(pageItem.GUID, contentItemData, false);
            }
        }
        
        Ins_PageDesign_PageCardList.Current.UpdatePageMetaList(false);
        Ins_PageDesign_PageCardList.Current.UpdatePageCardMetaList(false);
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();

        foreach (var pageItem in _sortedPageItemDataList)
        {
            _parentInsData.RemovePage(pageItem, true);
            foreach (var contentItemData in _pageItemToContentItemDataListDic[pageItem])
            {
                _parentInsData.ContentItemCollectionData.RemoveContentItem(pageItem.GUID, contentItemData, false);
            }
        }
        
        Ins_PageDesign_PageCardList.Current.UpdatePageMetaList(false);
        Ins_PageDesign_PageCardList.Current.UpdatePageCardMetaList(false);
    }
}
