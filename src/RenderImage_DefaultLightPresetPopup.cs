/*
 * Builds the light preset popup menu with one item for each LightPositionT value, labelled by
 * GetStringByPresetType. The item whose text equals the parent's "name" label gets a checkmark. On
 * Start it fills the menu, then moves itself under the object named "PanelForOverlayDepth1" if one
 * exists.
 */
using UnityEngine;
using System;

public class RenderImage_DefaultLightPresetPopup : MonoBehaviour
{
    private SBPopUpList popUpList;
    private UIFlow flowLayout;

    // Use this for initialization
    private void Start()
    {
        init();

        // set parent
        GameObject overlayPanel = GameObject.Find("PanelForOverlayDepth1");
        if (overlayPanel != null)
        {
            transform.SetParent(overlayPanel.transform);
        }
    }

    private void getComponents()
    {
        popUpList = transform.GetComponent<SBPopUpList>();
        // The UIFlow must sit on the first child of the first child; it lays out the menu items.
        flowLayout = transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
    }

    public void init()
    {
        getComponents();
        createMenuItems(popUpList.mWidth);
    }

    /// <summary>
    /// Any value other than the four listed ones returns an empty string, which would then be used
    /// as that item's label.
    /// </summary>
    public static string GetStringByPresetType(RenderPref.LightPositionT type)
    {
        switch (type)
        {
            case RenderPref.LightPositionT.FL:
                return "Left-Front";
            case RenderPref.LightPositionT.FR:
                return "Right-Front";
            case RenderPref.LightPositionT.RL:
                return "Left-Rear";
            case RenderPref.LightPositionT.RR:
                return "Right-Rear";
        }
        return "";
    }

    private void createMenuItems(int width)
    {
        string selectedValue = transform.parent.Find("name").GetComponent<UILabel>().text;
        GameObject menuItem = null;

        // Items are created in Enum.GetValues order, which is the enum's numeric order.
        Array orderArray = Enum.GetValues(typeof(RenderPref.LightPositionT));
        foreach (var order in orderArray)
        {
            menuItem = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style1"));
            SBMenuItem_Style1 item = menuItem.GetComponent<SBMenuItem_Style1>();

            RenderPref.LightPositionT type = (RenderPref.LightPositionT)order;
            string text = GetStringByPresetType(type);

            item.OriginalText = text;
            // Stores the enum name so that a selection handler can parse it back into the enum.
            item.mValue = type.ToString();
            menuItem.name = text;
            menuItem.transform.Find("name").GetComponent<UILabel>().text = text;

            if (text.Equals(selectedValue))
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
        // Called once, after every item has been added and the flow repositioned.
        popUpList.init();
    }

    private void OnDestroy()
    {
    }
}
