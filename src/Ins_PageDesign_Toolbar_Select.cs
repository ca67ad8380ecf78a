/*
 * Toolbar button that switches the tool to Select mode and shows whether that mode is active. Its
 * highlight follows the shared preferences: Start and OnEnable read the current tool mode, Start
 * subscribes to onChangedToolMode and OnDestroy unsubscribes. Mouse hover and press messages drive
 * the visual state. A release over the button counts as a click, which sets both the tool mode and
 * the selection mode.
 */
using UnityEngine;
using Zenject;

public class Ins_PageDesign_Toolbar_Select : MonoBehaviour
{
    private Preferences _preferences;

    [SerializeField] private SBButton _button;

    [SerializeField] private BoxCollider _boxCollider;

    private bool _isOn;

    private bool IsOn
    {
        get => _isOn;
        set
        {
            _isOn = value;
            if (_isOn)
            {
                SetState(SBButtonColor.State.Pressed, false);
            }
            else
            {
                SetState(SBButtonColor.State.Normal, false);
            }
        }
    }

    /// <summary>
    /// The Disabled state also turns off the collider so the button can no longer be hit. Every
    /// other state turns it back on.
    /// </summary>
    private void SetState(SBButtonColor.State state, bool immediate)
    {
        if (state == SBButtonColor.State.Disabled)
        {
            _boxCollider.enabled = false;
        }
        else
        {
            _boxCollider.enabled = true;
        }
        _button.SetState(state, immediate);
    }

    private void OnHover(bool isOver)
    {
        // Hover changes the look only while the mode is off and the button is enabled, so an
        // active button stays Pressed.
        if (!IsOn && _boxCollider.enabled)
        {
            SetState(isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
        }
    }

    private void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else
        {
            // A release counts as a click only if the touch still targets this button. With a
            // mouse, the pointer must also still be over the button, while a controller needs no
            // hover check. Other control schemes never click.
            if (UICamera.currentTouch.current == gameObject)
            {
                if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
                {
                    OnClickItem();
                }
                else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == gameObject)
                {
                    OnClickItem();
                }
            }
        }
    }

    private void OnClickItem()
    {
        IsOn = true;
        _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
        _preferences.BelleMexConfig.Ins_SelectionMode = SelectionModeType.Default;
    }

    private void HandleChangeToolMode(ToolModeT changedToolMode)
    {
        // The cursor is reset to Normal on every mode change, not only when switching to Select.
        IsOn = (changedToolMode == ToolModeT.Select);
        MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
    }

    private void OnDestroy()
    {
        _preferences.BelleMexConfig.onChangedToolMode -= HandleChangeToolMode;
    }

    private void OnEnable()
    {
        HandleChangeToolMode(_preferences.BelleMexConfig.ToolMode);
    }

    [Inject]
    public void Init(Preferences preferences)
    {
        _preferences = preferences;
    }

    private void Start()
    {
        HandleChangeToolMode(_preferences.BelleMexConfig.ToolMode);
        _preferences.BelleMexConfig.onChangedToolMode += HandleChangeToolMode;
    }
}
