/*
 * Toolbar button that opens the preferences window on click and hides itself on narrow screens.
 * Visibility is checked once in Start and again on every screen-size change that Preferences
 * reports.
 */
using System;
using Studio.Application.Services.Backend;
using Studio.DataModel.Preferences.DataTypes;
using Studio.Presentation.Services;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

public class ToolBar_Settings : MonoBehaviour {
	private ITooltipService _tooltipService;
	private PreferencesWindow_Factory _preferencesWindowFactory;
	private void OnHandleScreenSizeChanged() {
		// A width of 1024 hides the button, while 1066 or wider shows it.
		if (Screen.width < 1066)
		{
			this.gameObject.SetActive(false);
		}
		else
		{
			this.gameObject.SetActive(true);
		}
	}

	private void OnClick()
	{
		_preferencesWindowFactory.Create();
	}

	private void OnDestroy()
	{
		Preferences.Instance.onScreenSizeChanged -= OnHandleScreenSizeChanged;
	}

	private void Start()
	{
		Preferences.Instance.onScreenSizeChanged += OnHandleScreenSizeChanged;
		// Applies the initial visibility right after subscribing.
		OnHandleScreenSizeChanged();
	}

	[Inject]
	public void Init(PreferencesWindow_Factory preferencesWindowFactory, ITooltipService tooltipService)
	{
		_preferencesWindowFactory = preferencesWindowFactory;
		_tooltipService = tooltipService;
		
	}

	private void OnTooltip(bool isShow)
	{
		if (!isShow)
			return;

		// No shortcut and no help link are passed for this tooltip.
		_tooltipService.ShowTooltip("Edit Studio preferences", KeyboardShortcut.UNKNOWN);
	}
}
