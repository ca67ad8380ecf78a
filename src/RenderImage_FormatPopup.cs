/*
 * Fills the image-format popup with the options for the current renderer and puts a checkmark on
 * the option whose description matches the saved format. While the popup exists, the grandparent
 * UIPanel's depth is raised to 13, and OnDestroy sets it back to 11.
 */
using UnityEngine;
using System.Collections.Generic;


public class RenderImage_FormatPopup : MonoBehaviour
{
    private List<string> optionList = new List<string>();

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
        uiPanel = transform.parent.parent.GetComponent<UIPanel>();
    }

    public void init()
    {
        getComponents();

        RenderPref.RendererT rendererType = RenderPref.Instance.RendererType;
        optionList = RenderPref.GetImageFormatOptionList(rendererType);

        // The width is set before the sprites and items are sized, because all of them read
        // popUpList.mWidth.
        if (rendererType == RenderPref.RendererT.EyesightAnim)
        {
            popUpList.mWidth = 260;
        }

        trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
        trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;

        createMenuItems(optionList, popUpList.mWidth);

        uiPanel.depth = 13;
    }

    private void createMenuItems(List<string> optionList, int width)
    {
        // In animation mode the saved animation format is matched instead of the still-image
        // format. Matching compares description text, so the checkmark appears only if
        // ImageFormatDesc returns exactly the string in the option list.
        string selectedValue = RenderPref.ImageFormatDesc(
            RenderPref.Instance.IsAnim ? RenderPrefAnim.Instance.Anim_ImageFormat : RenderPref.Instance.ImageFormat, 
            RenderPref.Instance.RendererType);

        GameObject menuItem = null;

        foreach (string option in optionList)
        {
            menuItem = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style1"));
            SBMenuItem_Style1 item = menuItem.GetComponent<SBMenuItem_Style1>();

            item.OriginalText = option;
            if (option.Equals(selectedValue))
            {
                item.showIcon(true, "checkmark_white");
            }
            else
            {
                item.showIcon(false);
            }
            item.showIndicator(false);
            menuItem.name = option;
            menuItem.transform.Find("name").GetComponent<UILabel>().text = option;
            menuItem.GetComponent<UIWidget>().width = width;
            menuItem.GetComponent<UIWidget>().depth = 250;
            popUpList.addMenuItem(menuItem);
            flowLayout.Reposition();
        }
        popUpList.init();
    }

    private void OnDestroy()
    {
        uiPanel.depth = 11;
    }
}
