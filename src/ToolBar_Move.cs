/*
 * Drives the move tool button. A mouse click toggles BelleMexConfig.ToolMode between Move and
 * Select, and HandleToolModeChanged, subscribed in Start and removed in OnDestroy, keeps the
 * button look in step with the mode. Entering Move clears all action palettes and opens the move
 * tool only when something is selected. _isOn holds the mode and _isPressed only the pressed look.
 */
using Script.UI_Script.ActionPalette;
using Zenject;
using UnityEngine;

public class ToolBar_Move : MonoBehaviour {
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
            // A repeated value returns early, so the look is only set on a real change.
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
            _preferences.BelleMexConfig.ToolMode = ToolModeT.Move;
        }
        else {
            // Select replaces the mode only if it is still Move, so switching off never overrides
            // another tool.
            if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Move) {
                _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
            }
        }
    }

    private void SetState(SBButtonColor.State state, bool immediate) {
        _button.SetState(state, immediate);

        // The collider stays enabled in every state except Disabled.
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
            // Release toggles only for the mouse scheme and only while the pointer is still over
            // this object. A release aimed at another object resets the look to Normal when the
            // tool is off.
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

    private void ShowMoveTool() {
        _actionPaletteService.DestroyAllActionPalettes();
        
        // With an empty selection the palettes are only cleared and no move tool appears.
        if (_selectionManager.SelectingCount > 0) {
            _actionPaletteService.ActivateMoveTool();
        }
    }

    private void HandleToolModeChanged(ToolModeT changedToolMode) {
        // Any mode other than Move switches the button off and leaves the palettes alone.
        IsOn = changedToolMode == ToolModeT.Move;

        if (IsOn) {
            ShowMoveTool();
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
        // Since _isOn starts false, this returns early and applies no look.
        IsOn = false;
    }
}
