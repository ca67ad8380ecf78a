/*
 * Builds a drop-down of every RenderPref.DeviceOccupationT value when the component starts, then
 * moves itself under the overlay panel if one is found. init gathers the popup list and its flow
 * layout, and createMenuItems instantiates one menu item per enum value, ticking the one whose
 * name matches the parent's label.
 */
using UnityEngine;
using System;

/// <summary>
/// Drop-down listing every DeviceOccupationT value by its enum name, with the current one ticked.
/// </summary>
public class RenderImage_DeviceOccupation : MonoBehaviour
{
    private SBPopUpList popUpList;
    private UIFlow flowLayout;

    // Use this for initialization
    private void Start()
    {
        // init runs before the reparenting because createMenuItems reads the selected value from a
        // "name" label under the current parent; after SetParent that lookup would search the
        // overlay panel instead.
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
        // The flow layout is expected as the first child of the first child; the menu items are
        // laid out through it.
        flowLayout = transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
    }

    public void init()
    {
        getComponents();
        createMenuItems(popUpList.mWidth);
    }

    private void createMenuItems(int width)
    {
        string selectedValue = transform.parent.Find("name").GetComponent<UILabel>().text;
        GameObject menuItem = null;

        // Enum.GetValues returns the values sorted by their underlying numbers, so the menu
        // follows that order rather than declaration order.
        Array orderArray = Enum.GetValues(typeof(RenderPref.DeviceOccupationT));
        foreach (RenderPref.DeviceOccupationT order in orderArray)
        {
            menuItem = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style1"));
            SBMenuItem_Style1 item = menuItem.GetComponent<SBMenuItem_Style1>();

            string text = order.ToString();

            item.OriginalText = text;
            // The item value is the enum name itself, the same string shown on the label.
            item.mValue = order.ToString();
            menuItem.name = text;
            menuItem.transform.Find("name").GetComponent<UILabel>().text = text;

            // The tick appears only when the parent's label text equals the enum name exactly.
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
        // popUpList.init is called once, after every item has been added.
        popUpList.init();
    }
    private void OnDestroy()
    {
    }
}
