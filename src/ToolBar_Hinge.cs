/*
 * Drives the hinge tool button. A mouse click toggles BelleMexConfig.ToolMode between Hinge and
 * Select, and the button look follows the mode through HandleToolModeChanged, subscribed in Start
 * and removed in OnDestroy. Entering Hinge clears every action palette and activates the rotation
 * tool through IActionPaletteService. _isOn records the tool mode, while _isPressed records only
 * the look, so press and hover feedback stays apart from the mode.
 */
using Script.UI_Script.ActionPalette;
using Zenject;
using UnityEngine;

public class ToolBar_Hinge : MonoBehaviour {
    [SerializeField] private BoxCollider _boxCollider;

    [SerializeField] private SBButton _button;
    private bool _isOn;
    private bool _isPressed;

    private Preferences _preferences;
    private SelectionManager _selectionManager;
    private IActionPaletteService _actionPaletteService;

    [Inject]
    public void Init(
        IActionPaletteService actionPaletteService,
        Preferences preferences,
        SelectionManager selectionManager
    ) {
        _actionPaletteService = actionPaletteService;
        _preferences = preferences;
        _selectionManager = selectionManager;
    }

    private bool IsOn {
        get => _isOn;
        set {
            // Setting the same value returns early, so the look is left untouched.
            if (_isOn == value) {
                return;
            }

            _isOn = value;
            if (_isOn) {
                SetState(SBButtonColor.State.Pressed, false);
            }
            else {
                SetState(SBButtonColor.State.Normal, false);
            }
        }
    }

    private void ToggleItem() {
        IsOn = !IsOn;

        if (_isOn) {
            _preferences.BelleMexConfig.ToolMode = ToolModeT.Hinge;
        }
        else {
            // Turning off resets the mode to Select only while it is still Hinge, so a tool chosen
            // elsewhere in the meantime is kept.
            if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Hinge) {
                _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
            }
        }
    }

    private void SetState(SBButtonColor.State state, bool immediate) {
        _button.SetState(state, immediate);

        // _isPressed follows only the look; the collider is off only in the Disabled state.
        _isPressed = state == SBButtonColor.State.Pressed;
        _boxCollider.enabled = state != SBButtonColor.State.Disabled;
    }

    private void OnHover(bool isOver) {
        if (!_isPressed) {
            SetState(isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
        }
    }

    private void OnPress(bool isDown) {
        if (isDown) {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else {
            // Only the mouse scheme toggles on release, and only while the pointer is still over
            // this object. A release targeting another object restores Normal unless the tool is
            // on.
            if (UICamera.currentTouch.current == gameObject) {
                if (UICamera.currentScheme == UICamera.ControlScheme.Mouse) {
                    if (UICamera.hoveredObject == gameObject) {
                        ToggleItem();
                    }
                }
            }
            else {
                if (!_isOn) {
                    SetState(SBButtonColor.State.Normal, false);
                }
            }
        }
    }

    private void ShowHingeTool() {
        _actionPaletteService.DestroyAllActionPalettes();
        _actionPaletteService.ActivateRotationTool();
    }

    private void HandleToolModeChanged(ToolModeT changedToolMode) {
        // Any mode other than Hinge turns the button off without touching the palettes.
        IsOn = changedToolMode == ToolModeT.Hinge;

        if (IsOn) {
            ShowHingeTool();
        }
    }

    private void InitEventHandler() {
        _preferences.BelleMexConfig.onChangedToolMode += HandleToolModeChanged;
    }

    private void OnDestroy() {
        _preferences.BelleMexConfig.onChangedToolMode -= HandleToolModeChanged;
    }

    // Use this for initialization
    private void Start() {
        InitEventHandler();
        // _isOn already starts false, so this assignment returns early and sets no look; the
        // button keeps the state it has in the scene.
        IsOn = false;
    }
}
