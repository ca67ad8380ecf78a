/*
 * Builds a pop-up list with one item for each integer from SizeStart to SizeEnd and puts a
 * checkmark on the item whose text equals the current value. Start runs init first. init gathers
 * the surrounding components, sets the background and border to the list width, fills the list,
 * and then raises the grandparent panel's depth. OnDestroy restores the saved depth.
 */
using System;
using UnityEngine;
using PriviNex;

using Studio.Application;

/// <summary> サイズPopUp
/// 
/// このスクリプトは、入力のサイズ用PopUpに使用される。
/// </summary>
public class Ins_Size_PopUp : MonoBehaviour
{
	/* Private Variable*/
	private SBPopUpList popUpList = null;
	private UIFlow flowLayout = null;
	private Transform trsBackGnd = null;
	private Transform trsBorder = null;
	private UIPanel uiPanel;
	private UIInput uiInput;

	// currently selected value
	private string m_currentValue;
	private int m_uiPanelOrigDepth = 0;
    public int SizeStart;
    public int SizeEnd;
	/* Unity Methods */
	void Start()
	{
		init();
		// The pop-up is reparented only after init, so getComponents has already found the panel
		// and input through the original parent chain.
		GameObject temp = GameObject.Find("PanelForOverlayDepth1");
		if (null != temp)
			this.transform.SetParent(temp.transform);
	}

	/* Private Methods */

	/// <summary> GameObject取得
	/// </summary>
	private void getComponents()
	{
		popUpList = this.transform.GetComponent<SBPopUpList>();
		flowLayout = this.transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
		trsBackGnd = this.transform.Find("background");
		trsBorder = this.transform.Find("border");
		// Both lookups expect the pop-up to sit two levels below a UIPanel that has a child named
		// "Input".
		uiPanel = this.transform.parent.parent.GetComponent<UIPanel>();
		uiInput = this.transform.parent.parent.Find("Input").GetComponent<UIInput>();

		SBPopupListRoot popupListRoot = this.transform.parent.GetComponent<SBPopupListRoot>();
		if (null != popupListRoot.valueLabel)
		{
			m_currentValue = popupListRoot.valueLabel.text;
		}

		// This runs after the value-label read, so the input field's text wins when both are
		// present.
		if (null != uiInput)
		{
			m_currentValue = uiInput.value;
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
		// The original depth is saved before it is overwritten, so OnDestroy can put it back.
		m_uiPanelOrigDepth = uiPanel.depth;
		uiPanel.depth = 13;
	}
	#endregion Override

	/// <summary> メニューアイテム作成
	/// </summary>
	private void createMenuItems(int width)
	{
		// Menu Items
		GameObject go = null;

		// Both ends are inclusive. For example, SizeStart 8 and SizeEnd 12 give five items, 8
		// through 12.
		int[] pieces = new int[SizeEnd - SizeStart + 1];

		for (int i = 0; i < pieces.Length; ++i)
		{
			pieces[i] = SizeStart + i;
		}
		// メニューアイテムの複製
		for (int i = 0; i < pieces.Length; i++)
		{
			go = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style8"));
			SBMenuItem_Style8 menuItem = go.GetComponent<SBMenuItem_Style8>();
			string stringNumber = pieces[i].ToString();

			menuItem.OriginalText = stringNumber;
			menuItem.mValue = stringNumber;
			menuItem.position = SBMenuItem.Position.LeftBottom;
			go.name = stringNumber;

			// 表示名
			go.transform.Find("name").GetComponent<UILabel>().text = stringNumber;
			

			// check表示
			if (stringNumber.Equals(m_currentValue))
			{
				// The match is on text, so a current value of "10.0" checks no item, even though
				// the list contains 10.
				menuItem.showIcon(true, "checkmark_white");
			}
			else
			{
				menuItem.showIcon(false, null);
			}

			// 背景　サイズ設定
			go.GetComponent<UIWidget>().width = width;
			
			// 深さ設定
			go.GetComponent<UIWidget>().depth = 250;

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
		if (null != uiPanel)
			uiPanel.depth = m_uiPanelOrigDepth;
	}
}
