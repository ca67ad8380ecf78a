/*
 * Fills a popup list with two delete options when it starts. It finds its scroll view, content
 * layout, background and border children by fixed names and sizes them to the popup width. It then
 * instantiates one menu-item prefab per option and initialises the popup list after all items are
 * added.
 */
using System.Collections.Generic;
using UnityEngine;

public class RenderImage_QueueItem_DeletePopup : MonoBehaviour
{
	private SBPopUpList popUpList = null;
	private UIFlow flowLayout = null;
	private Transform trsBackGnd = null;
	private Transform trsBorder = null;

	List<string> optionList = new List<string>();

	void Start()
	{
		init();
	}

	void getComponents()
	{
		popUpList = GetComponent<SBPopUpList>();
		
		Transform trsContents = transform.Find("Scroll View");
		flowLayout = trsContents.GetChild(0).GetComponent<UIFlow>();

		trsBackGnd = trsContents.Find("background");
		trsBorder = trsContents.Find("border");
	}

	/// <summary>
	/// Options are appended without clearing optionList, so a second call adds both entries and
	/// their menu items again.
	/// </summary>
	public void init()
	{
		getComponents();

		optionList.Add("Delete All");
		optionList.Add("Delete Completed");

		trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
		trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;

		createMenuItems(optionList, popUpList.mWidth);

		transform.Find("Scroll View").GetComponent<UIPanel>().bottomAnchor.absolute = -68;
	}

	void createMenuItems(List<string> optionList, int width)
	{
		GameObject prefab = null;

		// Each option becomes a prefab instance named after its text, 34 units high and as wide as
		// the popup. The layout is repositioned after each item is added.
		foreach (string option in optionList)
		{
			prefab = (GameObject)Object.Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style1"));
			SBMenuItem_Style1 prefabMenu = prefab.GetComponent<SBMenuItem_Style1>();

			prefabMenu.OriginalText = option;
			prefabMenu.showIcon(false, null);
			prefabMenu.showIndicator(false);

			prefab.name = option;
			prefab.transform.Find("name").GetComponent<UILabel>().text = option;
			prefab.GetComponent<UIWidget>().width = width;
			prefab.GetComponent<UIWidget>().height = 34;
			prefab.GetComponent<UIWidget>().depth = 250;
			popUpList.addMenuItem(prefab);

			flowLayout.Reposition();
		}

		popUpList.init();
	}

	void OnDestroy()
	{

	}
}
