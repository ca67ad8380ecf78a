using UnityEngine;
using Zenject;

/// <summary>
/// Shows arrow styles as icons only; no item is checkmarked because every icon slot holds an arrow.
/// </summary>
public class Ins_ArrowStyle_PopUp : MonoBehaviour {
	private SBPopUpList popUpList = null;
	private UIFlow flowLayout = null;
	private Transform trsBackGnd = null;
	private Transform trsBorder = null;
	private UIPanel uiPanel = null;
	private UISprite uiIcon = null;

	//current setting value
	string m_currentValue = "";
	int m_uiPanelOrigDepth = 0;

	void Start()
	{
		init();
		GameObject panelForOverlayDepth1 = GameObject.Find ("PanelForOverlayDepth1");
		if (panelForOverlayDepth1 != null) 
			{
			transform.SetParent(panelForOverlayDepth1.transform);
		}
	}

	private void getComponents()
	{
		popUpList = this.transform.GetComponent<SBPopUpList>();

		flowLayout = this.transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();

		trsBackGnd = transform.Find("background");
		trsBorder = transform.Find("border");

		uiPanel = transform.parent.parent.GetComponent<UIPanel> ();
		uiIcon = transform.parent.parent.Find ("Icon").GetComponent<UISprite> ();
	}
	public void init()
	{
		getComponents();

		trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
		trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;

		createMenuItems(popUpList.mWidth);

		// The "Select arrow Style" pop-up is not visible on Smart Builder unless we change the z-index (aka. depth)
		m_uiPanelOrigDepth = uiPanel.depth;
		uiPanel.depth = 13;
	}

    void createMenuItems(int width)
	{
		GameObject item = null;

		// Get each arrow style to build its menu items.
		for (int i = 0; i <= 7; ++i) {
			Ins_StyleHelper.ArrowStyleT valueArrowStyle = (Ins_StyleHelper.ArrowStyleT)i;

			// "None" is not offered in the list.
			if (Ins_StyleHelper.ArrowStyleT.None == valueArrowStyle) continue;

			string strText = valueArrowStyle.ToString (); 

			item = (GameObject)Instantiate (
				(Resources.Load ("UI Elements/PopUpList/MenuItem_Style8"))
			);
			var menuItem = item.GetComponent<SBMenuItem_Style8> ();

			//set all value
			menuItem.OriginalText = strText;
			menuItem.mValue = strText;
			menuItem.position = SBMenuItem.Position.LeftBottom;
			item.name = strText;

			//set button name
			Transform transName = item.transform.Find ("name");
			UILabel nameLabel = transName.GetComponent<UILabel> ();
			// The label is blanked; the rotated icon alone identifies each style.
			nameLabel.text = "";

			//set button icon
			UISprite icon = menuItem.Icon;
			// Icon is 22 units wide and inset 4 above and below within the row.
			icon.rightAnchor.absolute = icon.leftAnchor.absolute + 22;
			icon.bottomAnchor.absolute = -4;
			icon.topAnchor.absolute = 4;


			menuItem.showIcon (true, Ins_StyleHelper.ArrowStyle.GetArrowStyleDropdownIconName (valueArrowStyle));
			// The icon is rotated 180 degrees, so dropdown sprites display flipped.
			icon.transform.localRotation = Quaternion.Euler (0, 0, 180);

			item.GetComponent<UIWidget> ().width = width;
			item.GetComponent<UIWidget> ().depth = 250;

			popUpList.addMenuItem (item);
			flowLayout.Reposition ();
		}

		popUpList.init ();
	}

    void OnDestroy()
	{
		// Restore the original depth setting to not break any future uses.
		if (uiPanel != null)
		{
			uiPanel.depth = m_uiPanelOrigDepth;
		}
	}
}
