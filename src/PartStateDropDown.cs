/*
 * Sizes a popup list's background and border to the list's width, then fills it with two menu
 * items, "Collapse all" and "Expand all", each built from a prefab, named, labelled, given that
 * width and depth 250, and added to the list. The flow layout is repositioned after each item is
 * added, and the list is initialised once both items are in.
 */
using UnityEngine;

public class PartStateDropDown : MonoBehaviour {

	SBPopUpList popUpList;
	UIFlow flowLayout;
	Transform trsBackGnd;
	Transform trsBorder;
	UIPanel uiPanel;

	void Start() {
		init();
	}

	void getComponents() {
		popUpList = transform.GetComponent<SBPopUpList>();
		// The flow layout is expected on the first child of this object's first child.
		flowLayout = transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
		trsBackGnd = transform.Find("background");
		trsBorder = transform.Find("border");
	}

	public void init() {
		getComponents();
		trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
		trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;
		Create(popUpList.mWidth);
	}

	void Create(int width) {
		GameObject itemInstance = null;
		string[] itemStrs = new string[] { "Collapse all", "Expand all" } ;
		foreach (var item in itemStrs)
		{
			itemInstance = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style1"));
			var menuItem = itemInstance.GetComponent<SBMenuItem_Style1>();
			menuItem.OriginalText = item;
			menuItem.showIcon(false, null);
			menuItem.showIndicator(false);

			itemInstance.name = item;
			itemInstance.transform.Find("name").GetComponent<UILabel>().text = item;
			itemInstance.GetComponent<UIWidget>().width = width;
			itemInstance.GetComponent<UIWidget>().depth = 250;
			popUpList.addMenuItem(itemInstance);
			flowLayout.Reposition();
		}
		popUpList.init();
	}
}
