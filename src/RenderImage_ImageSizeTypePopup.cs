/*
 * Builds a two-option drop-down, Preset and Custom, with a tick on the option that matches
 * RenderPref.IsCustomSize. init locates the popup parts, stretches the background and border to
 * the popup width, fills the option list and creates one menu item per option, then raises the
 * grandparent panel; OnDestroy lowers that panel again. init expects "background" and "border"
 * children and a UIPanel on the grandparent transform.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Two-item drop-down that chooses between preset and custom image sizes.
/// </summary>
public class RenderImage_ImageSizeTypePopup : MonoBehaviour
{
    private List<string> m_optionList = new List<string>();

    private SBPopUpList popUpList;
    private UIFlow flowLayout;

    private Transform trsBackGnd;
    private Transform trsBorder;

    private UIPanel uiPanel;

    private void Start()
    {
        init();
    }

    private void getComponents()
    {
        popUpList = transform.GetComponent<SBPopUpList>();
        flowLayout = transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
        trsBackGnd = transform.Find("background");
        trsBorder = transform.Find("border");
        // The panel two levels up, not one on this object, is the one whose depth is shifted while
        // the list is open.
        uiPanel = transform.parent.parent.GetComponent<UIPanel>();
    }

    public void init()
    {
        getComponents();

        // Background and border take the same width as the menu items, so the frame matches the
        // rows.
        trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
        trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;

        m_optionList.Add("Preset");
        m_optionList.Add("Custom");

        createMenuItems(popUpList.mWidth);

        // The parent panel is raised to depth 13 while open and set back to 11 when destroyed.
        uiPanel.depth = 13;
    }

    private void createMenuItems(int width)
    {
        // The tick follows IsCustomSize; index 1 is Custom and index 0 is Preset, matching the
        // order they are added.
        string selectedValue = RenderPref.Instance.IsCustomSize ? m_optionList[1] : m_optionList[0];

        GameObject menuItem = null;

        foreach (string option in m_optionList)
        {
            menuItem = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style1"));
            SBMenuItem_Style1 item = menuItem.GetComponent<SBMenuItem_Style1>();

            string optionText = option;

            // No mValue is set here, so each item is identified only by its text and object name.
            item.OriginalText = optionText;
            menuItem.name = optionText;
            menuItem.transform.Find("name").GetComponent<UILabel>().text = optionText;
            if (option.Equals(selectedValue))
            {
                item.showIcon(true, "checkmark_white");
            }
            else
            {
                item.showIcon(false);
            }
            item.showIndicator(false);
            menuItem.GetComponent<UIWidget>().width = width;
            menuItem.GetComponent<UIWidget>().depth = 250;
            popUpList.addMenuItem(menuItem);
            // The flow is repositioned after each addition, and popUpList.init runs once at the
            // end after both items exist.
            flowLayout.Reposition();
        }

        popUpList.init();
    }

    private void OnDestroy()
    {
        // Uses the panel found in getComponents, so this relies on init having run.
        uiPanel.depth = 11;
    }
}
