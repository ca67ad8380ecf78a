/*
 * Fills a pop-up list with one item for each custom style in preferences and checks the item whose
 * name equals the current style's name. Each item's value is the style id, while its label and
 * object name are the style name. Items other than the checked one and the default style get a
 * trash sub-menu. Clicking it opens a confirmation dialog, and confirming removes that style by
 * id.
 */
using UnityEngine;
using PriviNex;

using Studio.Application;

public class Ins_StyleList_PopUp : MonoBehaviour
{
	public GameObject m_menuItemPrefab;
	
	/* Private Variable*/
	private SBPopUpList popUpList = null;
	private UIFlow flowLayout = null;
	private Transform trsBackGnd = null;
	private Transform trsBorder = null;
	private UIPanel uiPanel;

	// currently selected style name
	private string m_currentValue;

	/* Unity Methods */

	void Start()
	{
		init();
		GameObject temp = GameObject.Find("PanelForOverlayDepth1");
		if(null != temp)
			this.transform.SetParent(temp.transform);
	}

	/* Private Methods */

	/// <summary> GameObject取得
	/// </summary>
	private void getComponents()
	{
		popUpList = this.transform.GetComponent<SBPopUpList>();
		Transform scrollView = this.transform.Find("Scroll View");
		flowLayout = scrollView.Find("FlowLayout").GetComponent<UIFlow>();
		trsBackGnd = this.transform.Find("background");
		trsBorder = this.transform.Find("border");

		// The current name is read only when the parent root has a value label. Without one,
		// m_currentValue stays null and no item is checked.
		if(null != this.transform.parent.GetComponent<SBPopupListRoot>().valueLabel)
        {
			// When there is no current instruction data, the default style name counts as the
			// current one.
			if (Ins_InsData.Current == null)
				m_currentValue = Ins_StyleData.INS_STYLEDATA_STYLE_NAME_DEFAULT;
			else
				m_currentValue = Ins_InsData.Current.StyleData.Name;
        }
	}

	#region Override

	/// <summary> 初期化メソッド
	/// </summary>
	public void init()
	{
		// コンポーネント
		this.getComponents();
		
		// 背景 サイズ
		this.trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
		this.trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;
		
		// メニューアイテム作成
		this.createMenuItems(popUpList.mWidth);

	}
	#endregion Override

	/// <summary> メニューアイテム作成
	/// </summary>
	private void createMenuItems(int width)
	{
		// Menu Items

		GameObject go = null;

		foreach (var custompair in Preferences.Instance.InstructionMakerPref.CustomStyleIdToName)
		{
			go = Instantiate(m_menuItemPrefab);
			Ins_MenuItem_Style menuItem = go.GetComponent<Ins_MenuItem_Style>();
			string id = custompair.Key;
			string stringNumber = custompair.Value;

			// 表示名
			go.transform.Find("name").GetComponent<UILabel>().text = stringNumber;
			
			menuItem.OriginalText = stringNumber;
			menuItem.mValue = id;
			go.name = stringNumber;

			// check表示
			bool showCheck = stringNumber.Equals(m_currentValue);
			// This is an exact, case-sensitive comparison against the current style name.
			if (showCheck)
			{
				menuItem.showCheck(true);
			}
			else
			{
				menuItem.showCheck(false);
			}
			// 背景　サイズ
			go.GetComponent<UIWidget>().width = width;

			// 深さ設定
			menuItem.UpdateDepth (250);

			// Show trashcan if applicable
			if (showCheck || stringNumber.Equals(Ins_StyleData.INS_STYLEDATA_STYLE_NAME_DEFAULT))
			{
				// The item's init shows the trash sub-menu and wires its hover colour only when
				// this flag is true.
				menuItem.IsShowSubMenu = false;
			}
			else
			{
				menuItem.IsShowSubMenu = true;
				EventDelegate.Add(menuItem.m_Button_Trash.onClick, () =>
				{
					var dialog = YesNoWindow.Instantiate("", "", "", "", false, 0, 0);
					dialog.YesText = "Delete";
					dialog.NoText = "Cancel";
					dialog.Title = "Delete Style";
					dialog.Text = "Are you sure you want to delete style \"" + menuItem.OriginalText + "\"";
					// menuItem is declared inside the loop, so each callback removes the id of the
					// item it was created for.
					dialog.OnSubmit = ret =>
					{
						if (ret)
						{
							Preferences.Instance.InstructionMakerPref.RemoveCustomStyle(menuItem.mValue);
						}
					};
					
				});
			}

			// スクロールバーに追加
			popUpList.addMenuItem(go);
			
			// Repositon
			flowLayout.Reposition();
		}

		// Init list
		popUpList.init();

	}

	void OnDestroy()
	{
	}
}
