/*
 * Opens a popup grid menu from a toolbar button and writes the chosen grid to
 * BelleMexConfig.GridType. Press and hover callbacks only set the button look, and isPressed stops
 * hover from clearing a pressed look. A completed click calls Show on the SBPopupListRoot on the
 * same object. That component's onSelectMenuItemWithHistory event, subscribed in Start, delivers
 * the selection.
 */
using System.Collections.Generic;
using UnityEngine;
using Studio.Connectivity;

public class ToolBar_GridMedium_DropDownButton : MonoBehaviour {
    // local variable
    private SBButton button;

    private SBPopupListRoot popUpListRoot;


    private bool isPressed;

    // methods defination

    public void SetState(SBButtonColor.State state, bool immediate) {
        button.SetState(state, immediate);
        if (state == SBButtonColor.State.Pressed) {
            isPressed = true;
        }
        else {
            isPressed = false;
        }
    }

    private void OnHover(bool isOver) {
        if (isPressed == false) {
            SetState(isOver == true ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
        }
    }

    /// <summary>
    /// Inside this method isPressed is the parameter. A release opens the popup only when the touch
    /// still targets this object and the controller scheme is active or the mouse is still over it;
    /// otherwise the look returns to Normal.
    /// </summary>
    private void OnPress(bool isPressed) {
        if (isPressed == true) {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else {
            if (UICamera.currentTouch.current == gameObject) {
                if (UICamera.currentScheme == UICamera.ControlScheme.Controller) {
                    popUpListRoot.Show();
                }
                else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse &&
                         UICamera.hoveredObject == gameObject) {
                    popUpListRoot.Show();
                }
                else if (isPressed == false) {
                    SetState(SBButtonColor.State.Normal, false);
                }
            }
            else {
                if (isPressed == false) {
                    SetState(SBButtonColor.State.Normal, false);
                }
            }
        }
    }

    /// <summary>
    /// Only the first item counts, and an empty list changes nothing. OriginalText must match a
    /// grid name exactly and case-sensitively: for example "Grid_Fine" selects Grid_Fine, while any
    /// other text leaves the grid type untouched.
    /// </summary>
    private void onSelectMenuItem(List<SBMenuItem> menuItemList) {
        if (menuItemList.Count == 0) {
            return;
        }

        SBMenuItem menuItem = menuItemList[0];
        string command = menuItem.OriginalText;

        if (command.Equals("Grid_Coarse")) {
            Preferences.Instance.BelleMexConfig.GridType = GridType.Grid_Coarse;
        }
        else if (command.Equals("Grid_Medium")) {
            Preferences.Instance.BelleMexConfig.GridType = GridType.Grid_Medium;
        }
        else if (command.Equals("Grid_Medium_Plate")) {
            Preferences.Instance.BelleMexConfig.GridType = GridType.Grid_Medium_Plate;
        }
        else if (command.Equals("Grid_Fine")) {
            Preferences.Instance.BelleMexConfig.GridType = GridType.Grid_Fine;
        }
    }

    private void initEventHandler() {
        popUpListRoot.onSelectMenuItemWithHistory += onSelectMenuItem;
    }

    // Use this for initialization
    private void getComponents() {
        button = GetComponent<SBButton>();
        popUpListRoot = GetComponent<SBPopupListRoot>();
    }

    private void Start() {
        // getComponents must run before initEventHandler, which subscribes on popUpListRoot.
        getComponents();
        initEventHandler();
    }
}
