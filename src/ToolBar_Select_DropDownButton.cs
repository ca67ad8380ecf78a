/*
 * Drop-down button that opens the selection-mode popup on release and applies the chosen item.
 * Start first collects the SBButton and SBPopupListRoot from the same GameObject, then subscribes
 * onSelectMenuItem to the popup. A chosen item sets SelectionMode in Preferences.Instance or runs
 * an invert through a menu handler.
 */
using System;
using UnityEngine;

public class ToolBar_Select_DropDownButton : MonoBehaviour {
	private SBButton button;
	private SBPopupListRoot popUpListRoot;
	
	private bool isPressed;
	
	public void SetState(SBButtonColor.State state, bool immediate)
	{
		button.SetState(state, immediate);

		if (state == SBButtonColor.State.Pressed)
		{
			isPressed = true;
		}
		else
		{
			isPressed = false;
		}
	}
	
	private void OnHover(bool isOver)
	{
		if (!isPressed)
		{
			SBButtonColor.State state = isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal;
			SetState(state, false);
		}
	}

	/// <summary>
	/// The parameter hides the field, so the !isPressed checks in the release branch read this
	/// parameter, which is false there; those branches always reset the look to Normal.
	/// </summary>
	private void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			SetState(SBButtonColor.State.Pressed, false);
		}
		else
		{
			if (UICamera.currentTouch.current == gameObject)
			{
				//Check for when we are "clicking" with a controller
				if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
				{
					// A controller release opens the list without a hover check; a mouse release
					// also needs the pointer to still be hovering this button.
					popUpListRoot.Show();
				}
				else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == gameObject)
				{
					popUpListRoot.Show();
				}
				else
				{
					if (!isPressed)
					{
						SetState(SBButtonColor.State.Normal, false);
					}
				}
			}
			else
			{
				if (!isPressed)
				{
					SetState(SBButtonColor.State.Normal, false);
				}
			}
		}
	}
	
		
	void onSelectMenuItem(SBMenuItem menuItem)
	{
		// Items are matched by exact, case-sensitive OriginalText; text that matches no case
		// changes nothing.
		if(menuItem.OriginalText.Equals("Default Select")) {
			Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Default;
		}else if(menuItem.OriginalText.Equals("By Color")) {
			Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Color;
		}else if(menuItem.OriginalText.Equals("By Type")) {
			Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Type;
		}else if(menuItem.OriginalText.Equals("By Type and Color")) {
			Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.ColorNType;
		}else if(menuItem.OriginalText.Equals("By Connected")) {
			Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Connected;
		}else if(menuItem.OriginalText.Equals("Invert Selection")) {
			if (MenuHandler.Current != null)
			{
				MenuHandler.Current.InvertSelection();
			}
			else
			{
				// Falls back to Ins_MenuHandler when no MenuHandler is present.
				Ins_MenuHandler.Current.InvertSelection();
			}
		}else if(menuItem.OriginalText.Equals("Rotate")) {
			Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Rotate;
		}
	}


	void initEventHandler() {	
		popUpListRoot.onSelectMenuItem += onSelectMenuItem;
	}
	
	
	void getComponents() {	
		button = GetComponent<SBButton>();
		popUpListRoot  = GetComponent<SBPopupListRoot>();
	}
	
	
	
	void Start () {	
		// Must run before initEventHandler, which subscribes through popUpListRoot.
		getComponents();
		initEventHandler();
	}

}
