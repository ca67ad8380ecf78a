using UnityEngine;
using Zenject;

/// <summary>
/// Builds one checkmarked menu item per FontStyle enum name; the item whose name equals the
/// pop-up's current label text gets the checkmark.
/// </summary>
public class Ins_FontStyle_PopUp : MonoBehaviour {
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
		// Reparenting happens after init, so the panel found by getComponents through
		// transform.parent.parent is the original one, not the overlay panel.
		GameObject panelForOverlayDepth1 = GameObject.Find("PanelForOverlayDepth1");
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
		// Assumes this pop-up sits two levels below the owning UIPanel; a missing parent throws
		// here.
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

		// Background and border take the list's configured width so they match the menu items
		// sized from the same value.
		trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
		trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;
		createMenuItems(popUpList.mWidth);

		// The "Select Font Style" pop-up is not visible on Smart Builder unless we change the z-index (aka. depth)
		m_uiPanelOrigDepth = uiPanel.depth;
		// The original depth is saved before overwriting so OnDestroy can put it back.
		uiPanel.depth = 13;
	}
	void createMenuItems(int width)
	{
		GameObject item = null;

		// Get each font style to build its menu items.
		string[] names = System.Enum.GetNames(typeof(FontStyle));
		for (int i = 0; (i < names.Length); ++i)
		{
			// Each item is a fresh prefab instance; nothing removes earlier items, so calling init
			// twice adds a second set.
			item = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style8"));
			var menuItem = item.GetComponent<SBMenuItem_Style8>();

			// Get the text for the current menu item (i.e. each distinct font style).
			string text = names[i];

			//set all value
			menuItem.OriginalText = text;
			menuItem.mValue = text;
			item.name = text;

			//set button name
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
			// Reposition runs after every add so the flow layout places each item below the
			// previous one.
			flowLayout.Reposition();
		}

		// The list is initialised only after all items are added.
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
