/*
 * Fills a popup with one menu item per PovrayPref.LightPositionT value, labelled by
 * GetStringByLightPositionType, and checks the item whose label equals the text of the parent's
 * "name" label. The preview transform comes from the parent's RenderImage_LightPosition. The guide
 * on that preview is shown for the checked item and for each hovered item, and it is hidden when
 * this popup is destroyed. Start builds the items and then moves the popup under the overlay panel
 * if that panel exists.
 */
using UnityEngine;
using System;
using Script.Services;

public class RenderImage_LightPositionPopup : MonoBehaviour
{
	SBPopUpList popUpList;
	UIFlow flowLayout;

	Transform m_preview_Tr;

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

		// The parent must carry RenderImage_LightPosition, or this line throws before any item is
		// created.
		m_preview_Tr 	= this.transform.parent.GetComponent<RenderImage_LightPosition> ().m_preview;
	}

	public void init()
	{
		getComponents();

		createMenuItems(popUpList.mWidth);
	}

	public static string GetStringByLightPositionType(PovrayPref.LightPositionT type){
		switch (type) {
		case PovrayPref.LightPositionT.LeftFrontWithSub:		return "Left-Front (with sub-light)";
		case PovrayPref.LightPositionT.RightFrontWithSub:		return "Right-Front (with sub-light)";

		case PovrayPref.LightPositionT.Left:		return "Left";
		case PovrayPref.LightPositionT.LeftFront:	return "Left-Front";
		case PovrayPref.LightPositionT.LeftBack:	return "Left-Back";

		case PovrayPref.LightPositionT.Right:		return "Right";
		case PovrayPref.LightPositionT.RightFront:	return "Right-Front";
		case PovrayPref.LightPositionT.RightBack:	return "Right-Back";

		case PovrayPref.LightPositionT.Front:		return "Front";
		case PovrayPref.LightPositionT.Back:		return "Back";
		}

		return "";
	}

	void createMenuItems(int width)
	{
		string currValue = this.transform.parent.Find ("name").GetComponent<UILabel> ().text;

		GameObject go = null;

		Array lightPositionValues = Enum.GetValues (typeof(PovrayPref.LightPositionT));
		// Each boxed enum value is unboxed to int and cast back, so items appear in the order
		// Enum.GetValues returns.
		foreach (int value in lightPositionValues) {
			go = (GameObject) UnityEngine.Object.Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style1"));

			SBMenuItem_Style1 menuItem 	= go.GetComponent<SBMenuItem_Style1> ();

			PovrayPref.LightPositionT lightPosType = (PovrayPref.LightPositionT)value;
			string strValue = GetStringByLightPositionType (lightPosType);

			menuItem.OriginalText = strValue;
			// mValue keeps the enum identifier rather than the display label, so the hover handler
			// can parse it back; the check-mark test compares display labels instead.
			menuItem.mValue  = lightPosType.ToString();
			go.name = strValue;
			go.transform.Find("name").GetComponent<UILabel>().text = strValue;

			if(strValue.Equals(currValue)){
				menuItem.showIcon(true, "checkmark_white");
				m_preview_Tr.GetComponent<RenderImage_Preview> ().ShowLightPositionGuide (lightPosType);
			}else{
				menuItem.showIcon(false, null);
			}
			menuItem.showIndicator(false);

			go.GetComponent<UIWidget>().width	= width;
			go.GetComponent<UIWidget>().depth = 250;

			menuItem.onHoverItem += delegate(SBMenuItem go0, bool isOver) {
				if(isOver){
					// Parsing ignores case. Moving the pointer off an item does nothing, so the
					// guide stays at the last hovered position.
					PovrayPref.LightPositionT tmpLightPosType = (PovrayPref.LightPositionT)Enum.Parse(typeof(PovrayPref.LightPositionT), menuItem.mValue, true);
					m_preview_Tr.GetComponent<RenderImage_Preview> ().ShowLightPositionGuide (tmpLightPosType);
				}
			};

			popUpList.addMenuItem (go);
			flowLayout.Reposition();
		}
		
		popUpList.init();
	}

	void OnDestroy(){
		// m_preview_Tr stays null if init never ran, and this guard skips the guide call in that
		// case.
		if (m_preview_Tr != null) {
			m_preview_Tr.GetComponent<RenderImage_Preview> ().HideLightPositionGuide ();
		}
	}
}
