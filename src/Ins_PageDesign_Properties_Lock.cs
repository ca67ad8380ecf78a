/// <summary>
/// Properties panel whose unlock button, when a page is current, asks the wrapper to set the lock
/// to false for every page selected in the page card list.
/// </summary>
public class Ins_PageDesign_Properties_Lock : Base_PageDesign_Property
{
    public SBButton m_Button_UnLock;

    protected override void InitEventHandlers()
    {
        EventDelegate.Add(m_Button_UnLock.onClick, () =>
        {
            if (Ins_PageDesign_PageView.Current.CurrentPageMeta != null)
            {
                _belleMexWrapper.Ins_PageDesign_PageItem_ChangeLock(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, false);
            }
        });
    }
}
