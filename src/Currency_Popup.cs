/*
 * Fills a popup list with one menu item for each currency from the currency info service, and puts
 * a checkmark on the default currency. Start calls init, which finds the needed components, sets
 * the background and border to the popup's width, and then builds the items. The object needs an
 * SBPopUpList on itself, children named "background" and "border" with UISprite, and a UIFlow on
 * the first child of its first child.
 */
using UnityEngine;
using Studio.Application.Services.Backend;
using Studio.DataModel.Info;

public class Currency_Popup : MonoBehaviour
{
    private SBPopUpList popUpList;
    private UIFlow flowLayout;

    private Transform trsBackGnd;
    private Transform trsBorder;
    private UIPanel uiPanel;

    void Start()
    {
        init();
    }

    private void getComponents()
    {
        this.popUpList = transform.GetComponent<SBPopUpList>();
        // GetChild throws if the first child or its first child is missing.
        this.flowLayout = transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
        this.trsBackGnd = transform.Find("background");
        this.trsBorder = transform.Find("border");
    }

    /// <summary>
    /// 메뉴 초기화
    /// </summary>
    public void init()
    {
        getComponents();

        this.trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
        this.trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;

        createMenuItemByCurrencyInfo(ICurrencyInfoService.Instance.GetCurrencyInfos(),popUpList.mWidth);
    }

    /// <summary>
    /// 현재 통화 정보를 기반으로 메뉴 생성
    /// </summary>
    private void createMenuItemByCurrencyInfo(System.Collections.Generic.ICollection<CurrencyInfo> currencyInfos, int width)
    {
        var defaultCurrencyInfo = ICurrencyInfoService.Instance.DefaultCurrency;
        GameObject objMenu = null;
        foreach (var currencyInfo in currencyInfos)
        {
            // A new copy of the menu item prefab is loaded and instantiated for each currency.
            objMenu = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style1"));

            SBMenuItem_Style1 item = objMenu.GetComponent<SBMenuItem_Style1>();
            item.OriginalText = currencyInfo.Name;

            // Only the item that matches the default currency shows the checkmark; every other
            // item has its icon hidden.
            if (defaultCurrencyInfo == currencyInfo)
            {
                item.showIcon(true, "checkmark_white");
            }
            else
            {
                item.showIcon(false, null);
            }

            item.showIndicator(false);
            
            objMenu.name = currencyInfo.Name;
            objMenu.transform.Find("name").GetComponent<UILabel>().text = currencyInfo.Name;
            objMenu.GetComponent<UIWidget>().width = width;
            // The high depth keeps the items drawn above the popup's background and border.
            objMenu.GetComponent<UIWidget>().depth = 250; // prevent overlapping

            popUpList.addMenuItem(objMenu);

            //추가/변경 메뉴 flow재배치
            flowLayout.Reposition();            
        }
        // The popup list is initialized only after all menu items have been added.
        popUpList.init();
    }
}
