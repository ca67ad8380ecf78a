/*
 * Popup list of selection modes with a click-catching shadow behind it. Start clears the indicator
 * of each item that does not match the current mode, then creates the overlay shadow. A click on
 * the shadow destroys this object. OnDestroy then returns the opening button to Normal and
 * disposes the shadow.
 */
using System;
using Studio.View.Overlay;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

public class ToolBar_SelectPopUpList : MonoBehaviour
{
	[SerializeField]
	private SBPopUpList _popUpList;
	[SerializeField]
	private UIWidget _widget;
	
	private IOverlayShadow _overlayShadow;

	[Inject]
	private IOverlayShadowRoot _overlayShadowPanelRoot;

	[Inject]
	private Preferences _preferences;

	[SerializeField]
	private SBMenuItem_Style1 _default;
	
	[SerializeField]
	private SBMenuItem_Style1 _color;
	
	[SerializeField]
	private SBMenuItem_Style1 _type;
	
	[SerializeField]
	private SBMenuItem_Style1 _colorNType;
	
	[SerializeField]
	private SBMenuItem_Style1 _connected;

	[SerializeField]
	private SBMenuItem_Style1 _rotate;

	private void Start()
	{
		UpdateCurrentSelection();
		ShowShadowPanel();
	}

	private void OnDestroy()
	{
		if (_popUpList.Parent != null)
		{
			if (_popUpList.Parent.GetComponent<ToolBar_Select_DropDownButton>() != null)
			{
				// The parent may be either kind of select button; whichever component is found
				// first is reset.
				_popUpList.Parent.GetComponent<ToolBar_Select_DropDownButton>().SetState(SBButtonColor.State.Normal, false);
			}
			else if (_popUpList.Parent.GetComponent<Ins_ToolBar_Select>() != null)
			{
				_popUpList.Parent.GetComponent<Ins_ToolBar_Select>().SetState(SBButtonColor.State.Normal, false);
			}
		}

		_overlayShadow?.Dispose();
	}

	private void UpdateCurrentSelection()
	{
		// These checks only hide indicators; the item matching the current mode is left unchanged.
		if (_preferences.BelleMexConfig.SelectionMode != SelectionModeType.Default)
		{
			_default.showIndicator(false);
		}

		if (_preferences.BelleMexConfig.SelectionMode != SelectionModeType.Color)
		{
			_color.showIndicator(false);
		}

		if (_preferences.BelleMexConfig.SelectionMode != SelectionModeType.Type)
		{
			_type.showIndicator(false);
		}

		if (_preferences.BelleMexConfig.SelectionMode != SelectionModeType.ColorNType)
		{
			_colorNType.showIndicator(false);
		}

		if (_preferences.BelleMexConfig.SelectionMode != SelectionModeType.Connected)
		{
			_connected.showIndicator(false);
		}

		// Unity's bool conversion on _rotate lets this list have no rotate item.
		if (_preferences.BelleMexConfig.SelectionMode != SelectionModeType.Rotate && _rotate)
		{
			_rotate.showIndicator(false);
		}
	}

	private void ShowShadowPanel()
	{
		// One below the list's panel depth, so a panel at depth 10 puts the shadow at 9,
		// underneath the list.
		_overlayShadow = _overlayShadowPanelRoot.Create(_widget.panel.depth - 1, _widget.tag);
		_overlayShadow.Clicked += HandleClickOnShadow;
	}

	private void HandleClickOnShadow(IOverlayShadow shadow)
	{
		// Destroying the object runs OnDestroy, which resets the opener and disposes this shadow.
		Destroy(gameObject);
	}
}
