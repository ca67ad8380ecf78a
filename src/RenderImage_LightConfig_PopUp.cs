/*
 * Builds a popup listing every light preset in RenderManager's light config dictionary and checks
 * the one named by the stored eyesight light preset. Start calls init, which looks up the child
 * widgets and the current preset name, sizes the background and border to the popup width, and
 * then creates one menu item per preset before calling SBPopUpList.init. Presets that may be
 * deleted get a trash button, which opens a confirmation window that removes and saves the preset.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Script.Services;

public class RenderImage_LightConfig_PopUp : MonoBehaviour
{
	SBPopUpList popUpList;
	UIFlow flowLayout;
	Transform trsBackGnd;
	Transform trsBorder;
	UIPanel uiPanel;
	public GameObject m_menuItemPrefab;

	string m_currentValue;

	void Start()
	{
		init ();

		//DEF 重なり順を調整
		GameObject PanelForOverlayDepth1 = GameObject.Find ("PanelForOverlayDepth1");
		if (PanelForOverlayDepth1 != null) {
			this.transform.SetParent (PanelForOverlayDepth1.transform);
		}
	}

	void getComponents(){
		popUpList = this.transform.GetComponent<SBPopUpList> ();
		Transform scrollView = this.transform.Find("Scroll View");
		flowLayout = scrollView.Find("FlowLayout").GetComponent<UIFlow>();
		trsBackGnd = this.transform.Find ("background");
		trsBorder = this.transform.Find ("border");

		m_currentValue = RenderPref.Instance.Eyesight_Light_PresetName;

		// A null stored name falls back to the default preset name, so an item can still be
		// checked.
		if (m_currentValue == null) {
			m_currentValue = RenderPref.Eyesight_DefaultPresetName;
		}
	}

	public void init()
	{
		getComponents();
		
		trsBackGnd.GetComponent<UISprite>().width 	= popUpList.mWidth;
		trsBorder.GetComponent<UISprite>().width  	= popUpList.mWidth;

		createMenuItems (popUpList.mWidth);
	}

	void createMenuItems(int width)
	{
		GameObject go = null;

		foreach (var i in RenderManager.Instance.m_RendererConfigDic_Light) {
			go = GameObject.Instantiate (m_menuItemPrefab);
			Ins_MenuItem_Style menuItem 	= go.GetComponent<Ins_MenuItem_Style> ();

			string strConfigName = i.Key;

			go.transform.Find("name").GetComponent<UILabel> ().text = strConfigName;
			menuItem.OriginalText			= strConfigName;
			menuItem.mValue 				= strConfigName;
			go.name 						= strConfigName;

			bool isCurrent = strConfigName.Equals (m_currentValue);

			if (isCurrent) {
				menuItem.showCheck (true);
			}else{
				menuItem.showCheck (false);

			}

			go.GetComponent<UIWidget>().width	= width;
			menuItem.UpdateDepth (250);

			// The current preset, the default preset and system-defined presets get no trash
			// sub-menu, so none of them can be deleted from this popup.
			if (isCurrent || strConfigName.Equals(RenderPref.Eyesight_DefaultPresetName) || i.Value.IsSystemDefinedPreset) {
				menuItem.IsShowSubMenu = false;
			} else {

				//SetActive非アクティブはInstantiateメソッドをUpdate内部で呼ぶくらい副作用が出るので以下非表示切り替えは行わない
				menuItem.IsShowSubMenu = true;
				EventDelegate.Add(menuItem.m_Button_Trash.onClick, ()=>
					{
						YesNoWindow yesNoWindow = YesNoWindow.Instantiate("","",
							"","", false, 1, 0);
						yesNoWindow.YesText = "Delete";
						yesNoWindow.NoText = "Cancel";
						yesNoWindow.Title = "Delete Style";
						yesNoWindow.Text = "Are you sure you want to delete \"" + menuItem.OriginalText + "\""; 
						// The preset is removed and saved only on Yes; the key is mValue, which
						// was set to the preset name above.
						yesNoWindow.OnSubmit = delegate(bool ret) {
							if(ret){
								RenderManager.Instance.m_RendererConfigDic_Light.Remove(menuItem.mValue);
								RenderManager.Instance.SavePresets ();
							}
						};

						// The popup is destroyed as soon as the trash button is clicked, before
						// the confirmation window is answered.
						Destroy (this.gameObject);	//SetActiveオブジェクトを非表示にするアプローチは何故かうまくいかないのでPopUp自身を削除
				});
			}

			popUpList.addMenuItem (go);
			flowLayout.Reposition ();
		}

		// popUpList.init runs once, after every item has been added.
		popUpList.init();
	}
	
	void OnDestroy(){
	}
}
