/*
 * Makes the toolbar button and certain held keys switch BelleMexConfig.ToolMode to Hand. The
 * button look follows the tool mode through HandleChangeToolMode, subscribed in Start and removed
 * in OnDestroy, so it turns off when any other tool is chosen. While the component is enabled,
 * HandlePreUpdate runs in UICamera's pre-update and maps holding Space, either Shift or the middle
 * mouse button to Hand, and releasing it to Select. Disabling removes that hook and leaves Hand
 * mode.
 */
using Zenject;
using UnityEngine;

public class ToolBar_Hand : MonoBehaviour {
    private Preferences _preferences;
    
    [SerializeField] private SBButton _button;
    [SerializeField] private BoxCollider _boxCollider;
    private bool _isOn;

    [Inject]
    public void Init(Preferences preferences) {
        _preferences = preferences;
    }

    /// <summary>
    /// The setter always reapplies the look, even when the value is unchanged, and never changes
    /// the tool mode itself.
    /// </summary>
    private bool IsOn {
        get => _isOn;
        set {
            _isOn = value;
            if (_isOn) {
                SetState(SBButtonColor.State.Pressed, false);
            }
            else {
                SetState(SBButtonColor.State.Normal, false);
            }
        }
    }

    private void SetState(SBButtonColor.State state, bool immediate) {
        if (state == SBButtonColor.State.Disabled) {
            _boxCollider.enabled = false;
        }
        else {
            _boxCollider.enabled = true;
        }

        _button.SetState(state, immediate);
    }

    private void OnHover(bool isOver) {
        // Hover is ignored while the tool is on or while the collider is disabled.
        if (!IsOn && _boxCollider.enabled) {
            SetState(isOver == true ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
        }
    }

    /// <summary>
    /// A release starts the tool only when the touch still targets this object and either the
    /// controller scheme is active or the mouse is still over it; a release elsewhere leaves the
    /// look as it is.
    /// </summary>
    private void OnPress(bool isPressed) {
        if (isPressed == true) {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else {
            if (UICamera.currentTouch.current == gameObject) {
                if (UICamera.currentScheme == UICamera.ControlScheme.Controller) {
                    OnClickItem();
                }
                else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse) {
                    if (UICamera.hoveredObject == gameObject) {
                        OnClickItem();
                    }
                }
            }
        }
    }

    private void OnClickItem() {
        // IsOn is set here as well, so the look is correct even if no mode-change event follows.
        IsOn = true;
        _preferences.BelleMexConfig.ToolMode = ToolModeT.Hand;
    }

    private void HandleChangeToolMode(ToolModeT changedToolMode) {
        IsOn = changedToolMode == ToolModeT.Hand;
        // The cursor goes back to Normal on every mode change, not only when entering Hand.
        MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
    }

    private void HandlePreUpdate() {
        // Shortcuts are ignored while a popup dialog is open.
        if (UICamera.IsPopUpDialogDisplaying) {
            return;
        }

        // Key-down is checked first, so if one key goes down and another comes up in the same
        // frame, the mode ends as Hand. Releasing any one of these keys returns to Select even if
        // another one is still held.
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.LeftShift) ||
            Input.GetKeyDown(KeyCode.RightShift) || Input.GetKeyDown(KeyCode.Mouse2)) {
            _preferences.BelleMexConfig.ToolMode = ToolModeT.Hand;
        }
        else if (Input.GetKeyUp(KeyCode.Space) || Input.GetKeyUp(KeyCode.LeftShift) ||
                 Input.GetKeyUp(KeyCode.RightShift) || Input.GetKeyUp(KeyCode.Mouse2)) {
            _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
        }
    }

    private void OnDisable() {
        // Only Hand mode is reset to Select; any other mode set elsewhere is kept.
        if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Hand) {
            _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
        }

        UICamera.OnPreUpdate -= HandlePreUpdate;
    }

    private void OnDestroy() {
        _preferences.BelleMexConfig.onChangedToolMode -= HandleChangeToolMode;
    }

    // Use this for initialization
    private void Start() {
        _preferences.BelleMexConfig.onChangedToolMode += HandleChangeToolMode;
    }

    private void OnEnable() {
        // Syncs the look and cursor with the current mode each time the component is enabled, then
        // hooks the shortcuts.
        HandleChangeToolMode(_preferences.BelleMexConfig.ToolMode);
        UICamera.OnPreUpdate += HandlePreUpdate;
    }
}
