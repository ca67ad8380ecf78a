/*
 * Drives the collision-check toggle button on the toolbar. A completed click flips
 * Preferences.Instance.BelleMexConfig.UseCollisionCheck. The button's pressed or normal look
 * follows that preference through the onChangedCollisionCheck handler, which Start registers and
 * OnDestroy removes. Hover and press callbacks only change the look, and the isPressed field stops
 * hover from clearing a pressed look. The tooltip reads the same preference to say what the next
 * click will do.
 */
using Studio.Application.Services.Backend;
using UnityEngine;
using UnityEngine.Serialization;

public class ToolBar_Collision : MonoBehaviour {
    private SBButton button;
    /// <summary>
    /// Mirrors whether the last state given to SetState was Pressed; OnHover relies on it so
    /// hovering never overwrites the pressed look.
    /// </summary>
    private bool isPressed;

    /// <summary>
    /// Help-link key passed to the tooltip; FormerlySerializedAs keeps values saved under the old
    /// field name.
    /// </summary>
    [FormerlySerializedAs("_helpLink")] [SerializeField] private ExternalLinkKeyEnum _helpLinkKey = ExternalLinkKeyEnum.CheckCollision;

    private void SetState(SBButtonColor.State state, bool immediate) {
        button.SetState(state, immediate);
        if (state == SBButtonColor.State.Pressed) {
            isPressed = true;
        }
        else {
            isPressed = false;
        }
    }

    void OnHover(bool isOver) {
        if (!isPressed) {
            SetState(isOver == true ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
        }
    }

    /// <summary>
    /// Inside this method isPressed is the parameter, not the field. A release counts as a click
    /// only when the touch still targets this object and either the controller scheme is active or,
    /// with the mouse, the pointer is still over it; otherwise the look falls back to Normal.
    /// </summary>
    void OnPress(bool isPressed) {
        if (isPressed == true) {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else {
            if (UICamera.currentTouch.current == gameObject) {
                if (UICamera.currentScheme == UICamera.ControlScheme.Controller) {
                    OnClickItem();
                }
                else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse &&
                         UICamera.hoveredObject == gameObject) {
                    OnClickItem();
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

    void getComponents() {
        button = GetComponent<SBButton>();
    }

    /// <summary>
    /// Only flips the preference; the button look changes when onChangedCollisionCheck calls
    /// HandleChangeCollisionCheck, not here.
    /// </summary>
    private void OnClickItem() {
        Preferences.Instance.BelleMexConfig.UseCollisionCheck =
                !Preferences.Instance.BelleMexConfig.UseCollisionCheck;
    }

    private void HandleChangeCollisionCheck() {
        if (Preferences.Instance.BelleMexConfig.UseCollisionCheck == true) {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else {
            SetState(SBButtonColor.State.Normal, false);
        }
    }

    private void initEventHandler() {
        // Matched by the Remove in OnDestroy, so a destroyed button is no longer called back.
        EventDelegate.Add(Preferences.Instance.BelleMexConfig.onChangedCollisionCheck, HandleChangeCollisionCheck);
    }

    private void OnDestroy() {
        EventDelegate.Remove(Preferences.Instance.BelleMexConfig.onChangedCollisionCheck, HandleChangeCollisionCheck);
    }

    // Use this for initialization
    private void Start() {
        // getComponents must come first because SetState below uses button; the initial look then
        // matches the stored preference before any change event has fired.
        getComponents();
        initEventHandler();
        if (Preferences.Instance.BelleMexConfig.UseCollisionCheck == true) {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else {
            SetState(SBButtonColor.State.Normal, false);
        }
    }

    private void OnTooltip(bool isShow) {
        // The tooltip names the action a click would take: when the check is on it offers to turn
        // it off, and when it is off it offers to turn it on.
        if (isShow) {
            if (Preferences.Instance.BelleMexConfig.UseCollisionCheck) {
                Services.TooltipService.Instance.ShowTooltip("Turn off collision detection",
                    helpLinkKey: _helpLinkKey);
            }
            else {
                Services.TooltipService.Instance.ShowTooltip("Turn on collision detection",
                    helpLinkKey: _helpLinkKey);
            }
        }
    }
}
