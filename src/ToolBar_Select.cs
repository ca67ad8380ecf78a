/*
 * Toolbar button that makes Select the active tool, with an icon, pressed look and tooltip that
 * follow the current selection mode. Zenject passes the services to Init, and Start then
 * subscribes to preference events, so both rely on _preferences already being set. Releasing the
 * button only writes ToolMode. The preference change then comes back through
 * HandleOnChangedToolMode into HandleOnChangedSelectionMode, which resets the action palettes and
 * refreshes the icon and cursor.
 */
using System;
using Script.UI_Script.ActionPalette;
using Studio.Application.Services.Backend;
using Studio.DataModel.Preferences.DataTypes;
using Studio.Presentation.Services;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

public class ToolBar_Select : MonoBehaviour
{
	[SerializeField]
	private SBButton _button;

	private IActionPaletteService _actionPaletteService;
	private Preferences _preferences;
	private ITooltipService _tooltipService;
	private IExternalLinksService _externalLinksService;

	/// <summary>
	/// Mirrors the last state given to the button; while it is true, hover cannot change the look.
	/// </summary>
	private bool _isPressed;

	[Inject]
	public void Init(IActionPaletteService actionPaletteService, Preferences preferences, ITooltipService tooltipService,
		IExternalLinksService externalLinksService)
	{
		_actionPaletteService = actionPaletteService;
		_preferences = preferences;
		_tooltipService = tooltipService;
		_externalLinksService = externalLinksService;
	}

	public ExternalLinkKeyEnum _helpLinkKey;

	private void SetState(SBButtonColor.State state, bool immediate)
	{
		_button.SetState(state, immediate);

		if (state == SBButtonColor.State.Pressed)
		{
			_isPressed = true;
		}
		else
		{
			_isPressed = false;
		}
	}

	private void OnHover(bool isOver)
	{
		// Keeps the active-tool (pressed) look from being replaced by hover or normal when the
		// pointer moves.
		if (!_isPressed)
		{
			SBButtonColor.State state = isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal;
			SetState(state, false);
		}
	}

	private void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			SetState(SBButtonColor.State.Pressed, false);
			// Press-down only changes the look; the tool mode is written on release.
			return;
		}

		// Switches tools only when the touch is still on this button at release.
		if (UICamera.currentTouch.current == gameObject)
		{
			_preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
		}
	}

	private void UpdateIcon()
	{
		// There is no default case, so an unlisted mode keeps the previous sprite.
		switch (_preferences.BelleMexConfig.SelectionMode)
		{
			case SelectionModeType.Default:
				_button.normalSprite = "select";
				break;
			case SelectionModeType.Color:
				_button.normalSprite = "select-by-color";
				break;
			case SelectionModeType.ColorNType:
				_button.normalSprite = "select-by-type-color";
				break;
			case SelectionModeType.Connected:
				_button.normalSprite = "select-by-connected";
				break;
			case SelectionModeType.Type:
				_button.normalSprite = "select-by-type";
				break;
			case SelectionModeType.Rotate:
				_button.normalSprite = "selectAndRotate";
				break;
		}
		
		// The pressed look tracks whether Select is the active tool, not the mouse state.
		if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Select)
		{
			SetState(SBButtonColor.State.Pressed, false);
		}
		else
		{
			SetState(SBButtonColor.State.Normal, false);
		}
	}

	private void UpdateCursor()
	{
		if (MouseCursorManager.Current != null)
			MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
	}

	private void HandleOnChangedToolMode(ToolModeT changedToolMode)
	{
		// Rereads ToolMode from preferences instead of using the passed value, so both events
		// share one refresh path.
		HandleOnChangedSelectionMode();
	}

	private void HandleOnChangedSelectionMode()
	{
		if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Select)
		{
			// Clears every palette each time Select is active, then brings back only the rotation
			// tool when the mode is Rotate.
			_actionPaletteService.DestroyAllActionPalettes();
			if (_preferences.BelleMexConfig.SelectionMode == SelectionModeType.Rotate)
			{
				_actionPaletteService.ActivateRotationTool();
			}
		}
		
		// Runs for every tool mode, so the button drops to Normal when another tool takes over.
		UpdateIcon();
		UpdateCursor();
	}

	private void InitEventHandler()
	{
		_preferences.BelleMexConfig.onChangedSelectionMode += HandleOnChangedSelectionMode;
		_preferences.BelleMexConfig.onChangedToolMode += HandleOnChangedToolMode;
	}

	private void OnDestroy()
	{
		_preferences.BelleMexConfig.onChangedSelectionMode -= HandleOnChangedSelectionMode;
		_preferences.BelleMexConfig.onChangedToolMode -= HandleOnChangedToolMode;
	}

	private void Start()
	{
		InitEventHandler();
		// Initial icon and state, drawn after subscribing so later changes are not missed.
		UpdateIcon();
	}

	private void OnTooltip(bool isShow)
	{
		// Hide requests are ignored; only showing is handled.
		if (!isShow)
			return;

		// Text and shortcut vary by mode, while every mode uses the same serialized help link key.
		switch (_preferences.BelleMexConfig.SelectionMode)
		{
			case SelectionModeType.Default:
				_tooltipService.ShowTooltip("Select and move parts", KeyboardShortcut.SET_SELECT_MODE_DEFAULT, _helpLinkKey);
				break;
			case SelectionModeType.Color:
				_tooltipService.ShowTooltip("Select parts of same color", KeyboardShortcut.SET_SELECT_MODE_COLOR, _helpLinkKey);

				break;
			case SelectionModeType.Type:
				_tooltipService.ShowTooltip("Select parts of same type", KeyboardShortcut.SET_SELECT_MODE_TYPE, _helpLinkKey);
				break;
			case SelectionModeType.ColorNType:
				_tooltipService.ShowTooltip("Select parts of same type and color", KeyboardShortcut.SET_SELECT_MODE_COLORANDTYPE,
					_helpLinkKey);
				break;
			case SelectionModeType.Connected:
				_tooltipService.ShowTooltip("Select parts that are connected", KeyboardShortcut.SET_SELECT_MODE_CONNECTED,
					_helpLinkKey);
				break;
			case SelectionModeType.Rotate:
				_tooltipService.ShowTooltip("Select parts and rotate", KeyboardShortcut.SET_SELECT_MODE_ROTATE, _helpLinkKey);
				break;
		}
	}
}
