/*
 * Builds a pop-up list with one MenuItem_Style1 entry per Ins_ImageDisplayT value, labelled with a
 * readable name and checkmarked when that name matches the value label's text. Start runs init,
 * which gathers components, sizes the background and border to popUpList.mWidth, builds the items
 * and raises the grandparent UIPanel depth to 13. The depth read in getComponents is written back
 * in OnDestroy.
 */
using System;
using UnityEngine;
using Zenject;

public class Ins_ImageDisplay_PopUp : MonoBehaviour {
	private SBPopUpList popUpList = null;
	private UIFlow flowLayout = null;
	private Transform trsBackGnd = null;
	private Transform trsBorder = null;
	private UIPanel uiPanel = null;

	//current setting value
	string m_currentValue = "";
	int depth;

	void Start()
	{
		init();
	}

	private void getComponents()
	{		
		popUpList = this.transform.GetComponent<SBPopUpList>();
		flowLayout = this.transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
		trsBackGnd = transform.Find("background");
		trsBorder = transform.Find("border");
		uiPanel = transform.parent.parent.GetComponent<UIPanel> ();
		// Saved before init overwrites the depth with 13, so OnDestroy can restore it.
		depth = uiPanel.depth;
		var listRoot = transform.parent.GetComponent<SBPopupListRoot>();
		if (listRoot.valueLabel != null)
		{
			m_currentValue = listRoot.valueLabel.text;
		}
	}
	public void init()
	{                                          
		getComponents();

		trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
		trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;

		createMenuItems(popUpList.mWidth);

		uiPanel.depth = 13;
	}

    /// <summary>
    /// Maps a display mode to its menu text; a value with no case falls back to "Fit to Page". This
    /// text, not the enum name, is what gets compared with the current value label.
    /// </summary>
    public static string GetItemDisplayName(Ins_ImageDisplayT type)
    {
        string strItemName = "Fit to Page";
        switch (type)
        { 
            case Ins_ImageDisplayT.Fit:
                strItemName = "Fit to Page";
                break;
            case Ins_ImageDisplayT.Fill:
                strItemName = "Fill Page";
                break;
            case Ins_ImageDisplayT.Stretch:
                strItemName = "Stretch to Fill Page";
                break;
            case Ins_ImageDisplayT.Center:
                strItemName = "Center";
                break;
            case Ins_ImageDisplayT.Tile:
                strItemName = "Tile";
                break;
        }
        return strItemName;
    }

    void createMenuItems(int width)
	{
		GameObject item = null;
        Ins_ImageDisplayT[] values = (Ins_ImageDisplayT[])System.Enum.GetValues(typeof(Ins_ImageDisplayT));
        foreach (Ins_ImageDisplayT type in values)
		{
            // The enum name becomes mValue, while the display name is used for the label, object
            // name and checkmark match; e.g. Stretch stores "Stretch" but shows "Stretch to Fill
            // Page".
            string strImageDisplayName = Enum.GetName(typeof(Ins_ImageDisplayT), type);
			item = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style1"));
			var menuItem = item.GetComponent<SBMenuItem_Style1>();

			UIButton uiButton = menuItem.GetComponent<UIButton>();
			// Channels are given as 0-255 and divided by 255 to fit Unity's 0-1 Color range.
			uiButton.defaultColor = new Color(33 / 255f, 35 / 255f, 40 / 255f);
			uiButton.hover = new Color(63 / 255f, 162 / 255f, 247 / 255f);

			string strDisplayName = GetItemDisplayName(type);
			//set all value
			menuItem.OriginalText = strDisplayName;
			item.name = strDisplayName;
			menuItem.mValue = strImageDisplayName;

			//set button name
			UILabel nameLabel = item.transform.Find("name").GetComponent<UILabel>();
			nameLabel.text = strDisplayName;

			if (strDisplayName.Equals(m_currentValue))
			{
				menuItem.showIcon(true, "checkmark_white");
			}
			else
			{
				menuItem.showIcon(false, null);
			}

			menuItem.showIndicator(false);

			item.GetComponent<UIWidget>().width = width;
			item.GetComponent<UIWidget>().depth = 250;

			popUpList.addMenuItem(item);
			// Repositioning after each add lets the flow layout arrange the items added so far.
			flowLayout.Reposition();
		}

		// Runs once, after all items have been added to the list.
		popUpList.init();
	}
	void OnDestroy()
	{
		if (uiPanel != null)
		{
			uiPanel.depth = depth;
		}
	}
}
