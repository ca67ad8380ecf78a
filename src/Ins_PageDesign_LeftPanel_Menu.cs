/*
 * Keeps the left panel's page counter, current-page box and "new page" button in step with the
 * shared page card list. Both display handlers hang on static events of
 * Ins_PageDesign_PageCardList, so they are added in Start and removed in OnDestroy. The label
 * shows the total page count, and the input shows the current card's 1-based position. When the
 * user submits or leaves the input, the typed number is clamped to the card list, and that card is
 * selected through the list's own click handler.
 */
using System;
using UnityEngine;

public class Ins_PageDesign_LeftPanel_Menu : MonoBehaviour
{
    public UILabel m_UILabel_numOfPages;
    public SBButton m_Button_newPages;
    public UIInput m_UIInput_currentPage;

    private void Start()
    {
        // Inserts after the current card's page, or after the last page in PageItemMetaList when
        // no card is current.
        EventDelegate.Add(m_Button_newPages.onClick, delegate
        {
            if (Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta != null)
            {
                Ins_PageDesign_PageCardList.Current.AddEmptyPageAfter(Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta.PageItemMeta, true, false);
            }
            else
            {
                Ins_PageDesign_PageCardList.Current.AddEmptyPageAfter(Ins_PageDesign_PageCardList.Current.PageItemMetaList[Ins_PageDesign_PageCardList.Current.PageItemMetaList.Count - 1], true, false);
            }
        });
        // These events are static, so the subscription outlives this object unless OnDestroy
        // removes it.
        Ins_PageDesign_PageCardList.onChangedPageCardList += new Ins_PageDesign_PageCardList.VoidDelegate(this.HandlePageDataChanged);
        Ins_PageDesign_PageCardList.onChangedCurrentPageCard += new Ins_PageDesign_PageCardList.VoidDelegate(this.HandleCurrentPageChanged);
        // Submit and deselect both commit the typed page, so clicking away applies the number just
        // as Enter does.
        EventDelegate.Add(this.m_UIInput_currentPage.onSubmit, new EventDelegate.Callback(this.HandleCurrentPageInputFieldChanged));
        EventDelegate.Add(this.m_UIInput_currentPage.onDeselected, new EventDelegate.Callback(this.HandleCurrentPageInputFieldChanged));
    }

    private void OnDestroy()
    {
        // A freshly built delegate for the same method and target matches the one added in Start,
        // so this removes that subscription.
        Ins_PageDesign_PageCardList.onChangedPageCardList -= new Ins_PageDesign_PageCardList.VoidDelegate(this.HandlePageDataChanged);
        Ins_PageDesign_PageCardList.onChangedCurrentPageCard -= new Ins_PageDesign_PageCardList.VoidDelegate(this.HandleCurrentPageChanged);
        EventDelegate.Remove(this.m_UIInput_currentPage.onSubmit, new EventDelegate.Callback(this.HandleCurrentPageInputFieldChanged));
        EventDelegate.Remove(this.m_UIInput_currentPage.onDeselected, new EventDelegate.Callback(this.HandleCurrentPageInputFieldChanged));
    }

    private void HandlePageDataChanged()
    {
        // Falls back to "0" when no list exists; with 12 pages the label reads "/ 12 Pages".
        string pageCount = (Ins_PageDesign_PageCardList.Current != null) ? Ins_PageDesign_PageCardList.Current.PageItemMetaList.Count.ToString() : "0";
        this.m_UILabel_numOfPages.text = "/ " + pageCount + " Pages";
    }

    private void HandleCurrentPageChanged()
    {
        // Stays 0 when no card is current, so the box then shows "1".
        int currentPageIndex = 0;
        if (Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta != null)
        {
            currentPageIndex = Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.IndexOf(Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta);
        }
        // Converts the 0-based index to the 1-based number shown, and sets it without notifying
        // listeners.
        this.m_UIInput_currentPage.Set((currentPageIndex + 1).ToString() ?? "", false);
    }

    private void HandleCurrentPageInputFieldChanged()
    {
        int pageNumber = 0;
        // Text that is not a number falls back to the current card's 1-based position.
        if (!int.TryParse(this.m_UIInput_currentPage.value, out pageNumber))
        {
            pageNumber = Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.IndexOf(Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta) + 1;
        }
        // Clamps into 1..card count: with 5 cards, "0" becomes 1 and "99" becomes 5.
        if (pageNumber < 1)
        {
            pageNumber = 1;
        }
        if (pageNumber > Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.Count)
        {
            pageNumber = Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.Count;
        }
        // Subtracts 1 to get back to a 0-based index, then selects the card as if it had been
        // clicked.
        Ins_PageDesign_PageCardList.Current.HandleOnClick(Ins_PageDesign_PageCardList.Current.m_pageCardMetaList[pageNumber - 1]);
    }
}
