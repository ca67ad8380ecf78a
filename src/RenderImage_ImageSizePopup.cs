/*
 * Fills the image-size popup with fixed landscape presets, or their portrait copies when portrait
 * orientation is saved. Each item is labelled through
 * RenderImage_ImageSize.getStringFromImageSize. The saved size picks the checkmarked item, falling
 * back to the first preset when the saved width is 0. The popup sizes its background and border to
 * its width, and holds the grandparent panel at depth 13 until OnDestroy restores 11.
 */
using UnityEngine;
using System.Collections.Generic;


public class RenderImage_ImageSizePopup : MonoBehaviour
{
    private List<Vector2> m_optionList = new List<Vector2>();
    private List<Vector2> m_optionListPortrait = new List<Vector2>();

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

        trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
        trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;

        // The presets are grouped 1:1, then 4:3, then 3:2 from 1620x1080, then 16:9 from 1024x576,
        // and they appear in the menu in this order.
        m_optionList.Add(new Vector2(1080, 1080));
        m_optionList.Add(new Vector2(640, 480));
        m_optionList.Add(new Vector2(800, 600));
        m_optionList.Add(new Vector2(1024, 768));
        m_optionList.Add(new Vector2(1280, 960));
        m_optionList.Add(new Vector2(1600, 1200));
        m_optionList.Add(new Vector2(2048, 1536));
        m_optionList.Add(new Vector2(4096, 3072));

        m_optionList.Add(new Vector2(1620, 1080));
        m_optionList.Add(new Vector2(2160, 1440));
        m_optionList.Add(new Vector2(3240, 2160));
        m_optionList.Add(new Vector2(1024, 576));
        m_optionList.Add(new Vector2(1280, 720));
        m_optionList.Add(new Vector2(1600, 900));
        m_optionList.Add(new Vector2(1920, 1080));
        m_optionList.Add(new Vector2(2048, 1152));
        m_optionList.Add(new Vector2(2560, 1440));
        m_optionList.Add(new Vector2(3840, 2160));
        m_optionList.Add(new Vector2(4096, 2304));

        // The portrait list holds the same presets with x and y swapped, index for index; for
        // example, 1920x1080 becomes 1080x1920.
        for (int i = 0; i < m_optionList.Count; i++)
        {
            m_optionListPortrait.Add(new Vector2(m_optionList[i].y, m_optionList[i].x));
        }

        createMenuItems(popUpList.mWidth);

        uiPanel.depth = 13;
    }

    private void createMenuItems(int width)
    {
        int curWidth = RenderPref.Instance.ImageWidth;
        int curHeight = RenderPref.Instance.ImageHeight;

        List<Vector2> curOptionList = RenderPref.Instance.IsPortrait ? m_optionListPortrait : m_optionList;
        // A saved size that matches no preset leaves every item without a checkmark.
        Vector2 pickedSize = curWidth == 0 ? curOptionList[0] : new Vector2(curWidth, curHeight); 

        GameObject menuItem = null;

        foreach (Vector2 option in curOptionList)
        {
            menuItem = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style1"));
            SBMenuItem_Style1 item = menuItem.GetComponent<SBMenuItem_Style1>();

            // The label uses the same format that getSizeFromString parses back into a width and
            // height.
            string optionStr = RenderImage_ImageSize.getStringFromImageSize(
                (int)option.x,
                (int)option.y);

            item.OriginalText = optionStr;
            menuItem.name = optionStr;
            menuItem.transform.Find("name").GetComponent<UILabel>().text = optionStr;
            // Exact float equality works here because every value is a whole number converted from
            // an int.
            if (option.x == pickedSize.x && option.y == pickedSize.y)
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
            flowLayout.Reposition();
        }
        popUpList.init();
    }

    private void OnDestroy()
    {
        uiPanel.depth = 11;
    }
}
