/// <summary>
/// Records adding a page at a given index. Redo inserts the page into its parent at that index and
/// undo removes it; each first restores the saved selection and then refreshes both page-card
/// lists.
/// </summary>
public class Ins_PageDesign_AddEmptyPageAction : Ins_PageDesign_UndoAction
{
    private Ins_PageItemData _pageItemData;
    private int _index;
    public Ins_PageDesign_AddEmptyPageAction(Ins_PageItemData itemData, int index)
    {
        _pageItemData = itemData;
        _index = index;
    }
    

    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();
        // With no parent, nothing is removed but the lists are still refreshed.
        _pageItemData.ParentInsData?.RemovePage(_pageItemData, true);
        Ins_PageDesign_PageCardList.Current.UpdatePageMetaList(false);
        Ins_PageDesign_PageCardList.Current.UpdatePageCardMetaList(false);
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        _pageItemData.ParentInsData?.InsertPage(_index, _pageItemData);
        Ins_PageDesign_PageCardList.Current.UpdatePageMetaList(false);
        Ins_PageDesign_PageCardList.Current.UpdatePageCardMetaList(false);
    }
}
