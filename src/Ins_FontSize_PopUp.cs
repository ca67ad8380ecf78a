using UnityEngine;
using Zenject;

/// <summary>
/// Offers a fixed list of font sizes; the checkmark follows the linked input field's value when
/// present.
/// </summary>
public class Ins_FontSize_PopUp : MonoBehaviour {
	private SBPopUpList popUpList = null;
	private UIFlow flowLayout = null;
	private Transform trsBackGnd = null;
	private Transform trsBorder = null;
	private UIPanel uiPanel = null;
	private UIInput uiInput = null;

	//current setting value
	string m_currentValue = "";
	int m_uiPanelOrigDepth = 0;

	void Start()
	{
		init();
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
		uiPanel = transform.parent.parent.GetComponent<UIPanel>();
		// Throws if the grandparent has no child named "Input"; the null check below only covers a
		// missing UIInput component.
		uiInput = transform.parent.parent.Find("Input").GetComponent<UIInput>();

        var listRoot = transform.parent.GetComponent<SBPopupListRoot>();
        if (listRoot.valueLabel != null)
        {
            m_currentValue = listRoot.valueLabel.text;
        }
        // The input field's value overrides the label text, so a typed size such as "14" checks
        // the "14" item.
        if (uiInput != null)
        {
            m_currentValue = uiInput.value;
        }
	}
	public void init()
	{
		getComponents();

		trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
		trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;
		createMenuItems(popUpList.mWidth);

		// The "Select Font Size" pop-up is not visible on Smart Builder unless we change the z-index (aka. depth)
		m_uiPanelOrigDepth = uiPanel.depth;
		uiPanel.depth = 13;
	}
	void createMenuItems(int width)
	{
		GameObject item = null;

		// Get each font size to build its menu items.
		int[] names = { 6,7,8,9,10,11,12,14,18,24,30,36,48,60,72,96 };
		for (int i = 0; (i < names.Length); ++i)
		{
			item = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style8"));
			var menuItem = item.GetComponent<SBMenuItem_Style8>();

			// Get the text for the current menu item (i.e. each distinct font size).
			string text = names[i].ToString();

			//set all value
			menuItem.OriginalText = text;
			menuItem.mValue = text;
			// Only this and the arrow pop-up place items at LeftBottom.
			menuItem.position = SBMenuItem.Position.LeftBottom;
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
