/*
 * Fills a popup with RenderPref.LightT_Eyesight entries and checks the one whose name equals the
 * parent's "name" label text. With a FloorOnly background, only Building and Mechanic are offered;
 * otherwise every value from Enum.GetValues is listed. Start builds the items and then moves the
 * popup under the overlay panel if that panel exists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Script.Services;

public class RenderImage_LightTypePopup_Eyesight : MonoBehaviour
{
	SBPopUpList popUpList;
	UIFlow flowLayout;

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
		flowLayout = this.transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
	}

	public void init()
	{
		getComponents();

		createMenuItems(popUpList.mWidth);
	}

	void createMenuItems(int width)
	{
		string currValue = this.transform.parent.Find ("name").GetComponent<UILabel> ().text;

		GameObject go = null;

		List< RenderPref.LightT_Eyesight> lightTypes = new List< RenderPref.LightT_Eyesight>();

		if (RenderPref.Instance.Eyesight_BackgroundType == RenderPref.BackgroundT.FloorOnly) {
			//グラデーションはBuilding,Mechanicのみ選択可
			lightTypes.Add (RenderPref.LightT_Eyesight.Building);
			lightTypes.Add (RenderPref.LightT_Eyesight.Mechanic);
		}else{
			Array values = Enum.GetValues (typeof(RenderPref.LightT_Eyesight));
			foreach (int value in values) {
				lightTypes.Add((RenderPref.LightT_Eyesight)value);
			}
		}

		foreach(RenderPref.LightT_Eyesight lightType in lightTypes){
			go = (GameObject) UnityEngine.Object.Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style1"));

			SBMenuItem_Style1 menuItem 	= go.GetComponent<SBMenuItem_Style1> ();

			// The label, the object name and mValue are all the enum identifier, so the check mark
			// appears only when the parent label holds exactly that case-sensitive text.
			string strName = lightType.ToString();

			menuItem.OriginalText = strName;
			menuItem.mValue  = lightType.ToString();
			go.name = strName;
			go.transform.Find("name").GetComponent<UILabel>().text = strName;

			if(strName.Equals(currValue)){
				menuItem.showIcon(true, "checkmark_white");
			}else{
				menuItem.showIcon(false, null);
			}
			menuItem.showIndicator(false);

			go.GetComponent<UIWidget>().width	= width;
			go.GetComponent<UIWidget>().depth = 250;

			popUpList.addMenuItem (go);
			// Reposition runs after each addition, and popUpList.init runs once after all items
			// are in place.
			flowLayout.Reposition();
		}
		
		popUpList.init();
	}
	
	void OnDestroy(){
	}
}
