using UnityEngine;
using Zenject;

/// <summary>
/// Lists part-ID label styles using each enum member's Description attribute as its text.
/// </summary>
public class Ins_IdStyle_PopUp : MonoBehaviour {
	private SBPopUpList popUpList = null;
	private UIFlow flowLayout = null;
	private Transform trsBackGnd = null;
	private Transform trsBorder = null;
	private UIPanel uiPanel = null;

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
		uiPanel = transform.parent.parent.GetComponent<UIPanel>();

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

		// The "Select Id Style" pop-up is not visible on Smart Builder unless we change the z-index (aka. depth)
		m_uiPanelOrigDepth = uiPanel.depth;
		uiPanel.depth = 13;
	}
	void createMenuItems(int width)
	{
		string[] enumNames = System.Enum.GetNames(typeof(Ins_BOMItemData.IdStyleT));
		for (int i = 0; (i < enumNames.Length); ++i)
		{
			GameObject item = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style8"));
			var menuItem = item.GetComponent<SBMenuItem_Style8>();
				
			//populate item value
			object[] attrs = typeof(Ins_BOMItemData.IdStyleT).GetMember(enumNames[i].ToString())[0].GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
			string text = "";
			
			if (attrs.Length > 0)
			{
				text = ((System.ComponentModel.DescriptionAttribute)attrs[0]).Description;
			}
			menuItem.OriginalText = text;
			// The stored value is the enum name while the checkmark compares the description
			// against the label.
			menuItem.mValue = enumNames[i].ToString();
			
			//set button name
			item.name = text;
			UILabel nameLabel = item.transform.Find("name").GetComponent<UILabel>();
			nameLabel.text = text;

			// Discern if the current menu item is actually the same
			// as the value of the text in the pop-up right now (i.e. was item selected at one point).
			if (text.Equals(m_currentValue))
			{
				menuItem.showIcon(true, "checkmark_white");
			}
			else
			{
				menuItem.showIcon(false, null);
			}

			item.GetComponent<UIWidget>().width = width;
			item.GetComponent<UIWidget>().depth = 250;

			popUpList.addMenuItem(item);
			flowLayout.Reposition();
		}

		popUpList.init();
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
