/*
 * Drives one previous or next arrow button. SetState keeps the collider and the color state in
 * step, and the UI event system's hover and press messages move the button between Normal, Hover
 * and Pressed. OnClicked is raised when a press is released over the button.
 */
using System;
using UnityEngine;

public class TabBar_NavigationTab : MonoBehaviour
{
    [SerializeField]
    private SBButtonColor _buttonColor;

    [SerializeField]
    private BoxCollider _boxCollider;

    private bool _isPressed = false;

    public event Action OnClicked;

    public void SetState(SBButtonColor.State state, bool immediate)
    {
        // Disabled turns the collider off, so the button gets no hover or press input until
        // another state is set.
        if (state == SBButtonColor.State.Disabled)
        {
            _boxCollider.enabled = false;
        }
        else
        {
            _boxCollider.enabled = true;
        }
        _buttonColor.SetState(state, immediate);
        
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
        // While the button is held down or disabled, hovering leaves its look alone.
        if (!_isPressed && _boxCollider.enabled)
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
            // A release over another object never clicks. With a mouse, the pointer must also
            // still hover this button, while a controller release always counts as a click.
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
                else if (isPressed == false)
                {
                    SetState(SBButtonColor.State.Normal, false);
                }
            }
            else if (isPressed == false)
            {
                SetState(SBButtonColor.State.Normal, false);
            }
        }
    }

    private void OnClickItem()
    {
        _isPressed = false;
        OnClicked?.Invoke();
    }
}
