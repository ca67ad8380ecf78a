/*
 * Drives the toolbar Select button and its drop-down of selection modes. Start caches the SBButton
 * and SBPopupListRoot, subscribes to preference events and draws the first icon. Releasing a press
 * on the button sets the tool mode to Select, and choosing a popup item sets Ins_SelectionMode or
 * inverts the selection. Those preference changes fire events that redraw the icon and pressed
 * state and reset the cursor, so the button follows the stored preferences rather than its own
 * clicks.
 */
using System;
using Studio.Application.Services.Backend;
using Studio.DataModel.Preferences.DataTypes;
using Services;
using UnityEngine;

public class Ins_ToolBar_Select : MonoBehaviour
{
    private SBButton button;
    /// <summary>
    /// Mirrors whether the last state set was Pressed; while true, hover changes are ignored so the
    /// pressed look stays.
    /// </summary>
    private bool isPressed;
    private SBPopupListRoot popUpListRoot;
    public UISprite targetIcon;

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

    void OnHover(bool isOver)
    {
        if (!isPressed)
        {
            if (isOver)
            {
                SetState(SBButtonColor.State.Hover, false);
            }
            else
            {
                SetState(SBButtonColor.State.Normal, false);
            }
        }
    }

    /// <summary>
    /// On release the tool mode changes only if the touch is still over this button; releasing
    /// elsewhere leaves the Pressed look until a preference event redraws it.
    /// </summary>
    void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else
        {
            if (UICamera.currentTouch.current == this.gameObject)
            {
                ToolModeT selectMode = ToolModeT.Select;
                Preferences.Instance.BelleMexConfig.ToolMode = selectMode;
            }
        }
    }

    void updateIcon()
    {
        // A mode without a case keeps the previous sprite.
        switch (Preferences.Instance.BelleMexConfig.Ins_SelectionMode)
        {
            case SelectionModeType.Default:
                targetIcon.spriteName = "select-14px";
                break;
            case SelectionModeType.Color:
                targetIcon.spriteName = "select-color-14px";
                break;
            case SelectionModeType.ColorNType:
                targetIcon.spriteName = "select-type-color-14px";
                break;
            case SelectionModeType.Connected:
                targetIcon.spriteName = "select-connected-14px";
                break;
            case SelectionModeType.Type:
                targetIcon.spriteName = "select-type-14px";
                break;
        }
        // The pressed look always follows the ToolMode preference, whichever mode icon is shown.
        if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Select)
        {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else
        {
            SetState(SBButtonColor.State.Normal, false);
        }
        
    }

    void updateCursor()
    {
        if (MouseCursorManager.Current != null)
        {
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
        }
    }

    private void HandleOnChangedToolMode(ToolModeT changedToolMode)
    {
        updateIcon();
        updateCursor();
    }

    private void HandleOnChangedSelectionMode()
    {
        updateIcon();
        updateCursor();
    }

    private void initEventHandler()
    {
        Preferences.Instance.BelleMexConfig.onChangedInsSelectionMode += HandleOnChangedSelectionMode;
        Preferences.Instance.BelleMexConfig.onChangedToolMode += HandleOnChangedToolMode;
        popUpListRoot.onSelectMenuItem += onSelectMenuItem;
    }

    void onSelectMenuItem(SBMenuItem menuItem)
    {
        // Items are matched on OriginalText; titles not listed here are ignored.
        if (menuItem.OriginalText.Equals("Default Select"))
        {
            Preferences.Instance.BelleMexConfig.Ins_SelectionMode = SelectionModeType.Default;
        }
        else if (menuItem.OriginalText.Equals("By Color"))
        {
            Preferences.Instance.BelleMexConfig.Ins_SelectionMode = SelectionModeType.Color;
        }
        else if (menuItem.OriginalText.Equals("By Type"))
        {
            Preferences.Instance.BelleMexConfig.Ins_SelectionMode = SelectionModeType.Type;
        }
        else if (menuItem.OriginalText.Equals("By Type and Color"))
        {
            Preferences.Instance.BelleMexConfig.Ins_SelectionMode = SelectionModeType.ColorNType;
        }
        else if (menuItem.OriginalText.Equals("By Connected"))
        {
            Preferences.Instance.BelleMexConfig.Ins_SelectionMode = SelectionModeType.Connected;
        }
        else if (menuItem.OriginalText.Equals("Invert Selection"))
        {
            // MenuHandler.Current is preferred, and Ins_MenuHandler.Current is used only when it
            // is null.
            if (MenuHandler.Current != null)
            {
                MenuHandler.Current.InvertSelection();
            }
            else
            {
                Ins_MenuHandler.Current.InvertSelection();
            }
        }
    }

    private void getComponents()
    {
        button = GetComponent<SBButton>();
        popUpListRoot = GetComponent<SBPopupListRoot>();
    }

    void OnDestroy()
    {
        Preferences.Instance.BelleMexConfig.onChangedInsSelectionMode -= HandleOnChangedSelectionMode;
        Preferences.Instance.BelleMexConfig.onChangedToolMode -= HandleOnChangedToolMode;
    }
    // Use this for initialization
    void Start ()
    {
        // Components must be fetched first, because initEventHandler subscribes on popUpListRoot
        // and updateIcon calls button.SetState.
        getComponents();
        initEventHandler();
        updateIcon();
    }

    void OnTooltip(bool isShow)
    {
        // Only showing is handled; a false isShow does nothing here.
        if(isShow)
        {
            switch (Preferences.Instance.BelleMexConfig.Ins_SelectionMode)
            {
                case SelectionModeType.Default:
                    TooltipService.Instance.ShowTooltip("Select and move parts", KeyboardShortcut.Ins_selectModeSelect, ExternalLinkKeyEnum.None);
                    break;
                case SelectionModeType.Color:
                    TooltipService.Instance.ShowTooltip("Select parts of same color", KeyboardShortcut.Ins_selectModeColor, ExternalLinkKeyEnum.None);
                    break;
                case SelectionModeType.Type:
                    TooltipService.Instance.ShowTooltip("Select parts of same type", KeyboardShortcut.Ins_selectModeType, ExternalLinkKeyEnum.None);
                    break;
                case SelectionModeType.ColorNType:
                    TooltipService.Instance.ShowTooltip("Select parts of same type and color", KeyboardShortcut.Ins_selectModeTypeColor, ExternalLinkKeyEnum.None);
                    break;
                case SelectionModeType.Connected:
                    TooltipService.Instance.ShowTooltip("Select parts that are connected", KeyboardShortcut.Ins_selectModeConnected, ExternalLinkKeyEnum.None);
                    break;
            }
        }
    }
}
