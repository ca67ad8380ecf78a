using System;
using Studio;
using UnityEngine;
using PriviNex;
using System.Linq;
using Studio.Application;

/// <summary>
/// This is a UI item that has PopUpList submenu
/// </summary>
public class RenderImage_MenuItem_CameraConfig : SBMenuItem
{
	/* Variables */
	public UIButton m_Button;
	public UIWidget m_Widget_SubMenu;

	/* In use */
	public SBButton m_Button_Trash;

	private bool m_IsShowSubMenu = false;
	/// <summary>
	/// IsShowSubMenu is read only in init, so it must be set before init runs; setting it later
	/// does not show or hide the submenu.
	/// </summary>
	public bool IsShowSubMenu
	{
		get { return this.m_IsShowSubMenu; }
		set { this.m_IsShowSubMenu = value; }
	}

	/* Methods */

	/// <summary> Check表示切り替え
	/// </summary>
	/// <param name="flag">true：表示、false：非表示</param>
	public void showCheck(bool flag)
	{
		if (flag)
		{
			transform.Find("check").gameObject.SetActive(true);
		}
		else
		{
			transform.Find("check").gameObject.SetActive(false);
		}
	}

	/// <summary> ショートカットキー表示切り替え
	/// 
	/// null processing
	/// </summary>
	/// <param name="flag">true：表示、false：非表示</param>
	public void showShortCutKey(bool flag)
	{
	}

	/// <summary> Partially override methods
	/// 
	/// 機能を有効化する際の処理
	/// 
	/// Change only the character color of menu
	/// </summary>
	public override void enable()
	{
		UILabel[] labels = this.GetComponentsInChildren<UILabel>();
		foreach(var label in labels)
		{
			label.color = Color.white;
		}
		// The collider is re-enabled along with the colour, so an enabled item takes clicks again;
		// enable and disable must stay paired.
		this.GetComponent<BoxCollider>().enabled = true;
	}

	/// <summary> Partially override methods
	/// 
	/// This is a process when disabling the function
	/// 
	/// Change only the character color of menu
	/// </summary>
	public override void disable()
	{
		UILabel[] labels = this.GetComponentsInChildren<UILabel>();
		foreach(var label in labels)
		{
			label.color = Color.gray;
		}
		// Turning off the collider is what actually blocks clicks; the grey label colour alone
		// would leave the item clickable.
		this.GetComponent<BoxCollider>().enabled = false;
	}


	/// <summary> Process the equivalent of 'ShortCutkeyManager.setShortCutkey'.
	/// 
	/// null processing
	/// </summary>
	public void setShortCutkey(string key)
	{
		return;
	}

	/// <summary> Methods declared in advance
	/// 
	/// 初期化メソッド
	/// </summary>
	public override void init()
	{
		// All the menu items have to intialize originalText.
		UILabel nameLabel = this.transform.Find("name").GetComponent<UILabel>();
		// originalText is captured only once, so a later init does not pick up a label already
		// suffixed with "...".
		if (null == this.originalText)
			this.originalText = nameLabel.text;

		// has sub menu check?
		// isOpenDialog is terms to show "..." on UI
		if ("" != this.subPopUpListPreFabName || 0 != this.subItems.Count)
		{
			// An item with a child never gets the "..." suffix, even if isOpenDialog is also set.
			this.hasChild = true;
		}
		else if (this.isOpenDialog)
		{
			nameLabel = this.transform.Find("name").GetComponent<UILabel>();
			nameLabel.text = this.originalText + "...";
		}

		// disable if bool is true
		if (this.isDisable)
		{
			// Runs after the label text is set, so the "..." suffix is also greyed.
			this.disable();
		}

		// Show submenu
		m_Widget_SubMenu.gameObject.SetActive(IsShowSubMenu);
		// Hover handlers are attached only when the submenu is shown, and each init assignment
		// replaces the previous handler rather than stacking.
		if (IsShowSubMenu)
		{
			// Add callback on hover event
			foreach (var uiEventListener in m_Widget_SubMenu.GetComponentsInChildren<UIEventListener>())
			{
				uiEventListener.onHover = delegate (GameObject go, bool state)
				{
					// Here the hover highlight is plain white rather than the button's hover
					// colour, and it clears on exit.
					m_Button.defaultColor = state ? Color.white : Color.clear;
				};
			}
		}
	}


	/// <summary> UI Depth の更新
	/// </summary>
	/// <param name="baseDepth">Depth base number.</param>
	public void UpdateDepth(int baseDepth)
	{
		GetComponent<UIWidget>().depth = baseDepth;
		// Submenu children sit one above the item, for example base 250 gives children 251, so
		// they draw over the item background.
		int subBaseDepth = baseDepth + 1;
		for (int i = 0; i < m_Widget_SubMenu.transform.childCount; i++)
		{
			var child = m_Widget_SubMenu.transform.GetChild(i);
			var widget = child.GetComponent<UIWidget>();
			// Children without a UIWidget keep their own depth.
			if (null != widget)
				widget.depth = subBaseDepth;
		}
	}

}
