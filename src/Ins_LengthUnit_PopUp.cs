using UnityEngine;
using Zenject;
using System;

/// <summary>
/// Length-unit list built from a prefab field; it never changes panel depth, so OnDestroy has
/// nothing to restore.
/// </summary>
public class Ins_LengthUnit_PopUp : MonoBehaviour {
	private SBPopUpList popUpList = null;
	private UIFlow flowLayout = null;
	private Transform trsBackGnd = null;
	private Transform trsBorder = null;
	private UIPanel uiPanel = null;

	//current setting value
	private string m_currentValue = "";
	public GameObject m_menuItemPrefab;
	void Start()
	{
		init();
		GameObject panelForOverlayDepth1 = GameObject.Find ("PanelForOverlayDepth1");
		if (panelForOverlayDepth1 != null) {
			transform.SetParent (panelForOverlayDepth1.transform);
		}
	}

	private void getComponents()
	{
		popUpList = this.transform.GetComponent<SBPopUpList>();

		// This local hides the component's transform; the other lookups use this.transform on
		// purpose.
		Transform transform = this.transform.Find("Scroll View");
		flowLayout = transform.Find ("FlowLayout").GetComponent<UIFlow>();
		trsBackGnd = this.transform.Find("background");
		trsBorder = this.transform.Find("border");

		SBPopupListRoot listRoot = this.transform.parent.GetComponent<SBPopupListRoot>();
		// Only this pop-up tolerates a missing SBPopupListRoot.
		if (listRoot != null && listRoot.valueLabel != null)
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
	}
	
	/// <summary>
	/// Affects the checkmark only if called before Start runs init.
	/// </summary>
	public void SetCurrentValue(string strValue)
	{
		m_currentValue = strValue;
	}

	void createMenuItems(int width)
	{
		GameObject item = null;

		Ins_StyleHelper.LengthUnitT[] units = (Ins_StyleHelper.LengthUnitT[])Enum.GetValues(typeof(Ins_StyleHelper.LengthUnitT));
		for (int i = 0; i < units.Length; ++i)
		{
			// m_menuItemPrefab must be assigned in the inspector and carry
			// Ins_FontFamily_MenuItem_Style.
			item = Instantiate(m_menuItemPrefab);
			var menuItem = item.GetComponent<Ins_FontFamily_MenuItem_Style>();

			string strUnit = Ins_StyleHelper.LengthUnit.GetUnitString(units[i]);

			// Get the text for the current menu item (i.e. each distinct length unit).
			string text = strUnit;

			//set button name
			UILabel nameLabel = item.transform.Find("name").GetComponent<UILabel>();
			nameLabel.text = text;

			//set all value
			menuItem.OriginalText = text;
			menuItem.mValue = text;
			item.name = text;

			// Discern if the current menu item is actually the same
			// as the value of the text in the pop-up right now (i.e. was item selected at one point).
			if (text.Equals(m_currentValue))
			{
				menuItem.showIcon(true);
			}
			else
			{
				menuItem.showIcon(false);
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
	}
}
