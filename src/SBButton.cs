using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// The app's button: SBButtonColor's state colors plus a click event list, sprites per state and
/// check/radio behaviour, as NGUI's UIButton adds them to UIButtonColor. A click on a check
/// button flips IsChecked, on a radio button sets it, before onClick runs.
/// </summary>
[AddComponentMenu("SB/SB Button")]
public class SBButton : SBButtonColor
{
    /// <summary>
    /// The button whose onClick is running.
    /// </summary>
    public static SBButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    /// <summary>
    /// The sprite whose name follows the state; the widget of the tween target when not set.
    /// </summary>
    public UISprite sprite;

    [SerializeField]
    private string _normalSprite;
    [SerializeField]
    private string _hoverSprite;
    [SerializeField]
    private string _pressedSprite;
    [SerializeField]
    private string _disabledSprite;

    /// <summary>
    /// A button is enabled when its component is enabled and its collider (if any) takes clicks.
    /// Setting it turns the collider on or off and shows the Disabled or Normal state.
    /// </summary>
    public override bool isEnabled
    {
        get
        {
            if (!enabled)
            {
                return false;
            }

            var collider = GetComponent<Collider>();
            return collider == null || collider.enabled;
        }
        set
        {
            if (isEnabled == value)
            {
                return;
            }

            var collider = GetComponent<Collider>();
            if (collider != null)
            {
                collider.enabled = value;
            }
            else
            {
                enabled = value;
            }
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    public string normalSprite
    {
        get => _normalSprite;
        set
        {
            _normalSprite = value;
            if (mState == State.Normal)
            {
                ApplySprite(value);
            }
        }
    }

    public string hoverSprite
    {
        get => _hoverSprite;
        set
        {
            _hoverSprite = value;
            if (mState == State.Hover)
            {
                ApplySprite(value);
            }
        }
    }

    public string pressedSprite
    {
        get => _pressedSprite;
        set
        {
            _pressedSprite = value;
            if (mState == State.Pressed)
            {
                ApplySprite(value);
            }
        }
    }

    public string disabledSprite
    {
        get => _disabledSprite;
        set
        {
            _disabledSprite = value;
            if (mState == State.Disabled)
            {
                ApplySprite(value);
            }
        }
    }

    public override void SetState(State state, bool instant = false)
    {
        base.SetState(state, instant);

        switch (mState)
        {
            case State.Hover:
                ApplySprite(string.IsNullOrEmpty(_hoverSprite) ? _normalSprite : _hoverSprite);
                break;
            case State.Pressed:
                ApplySprite(string.IsNullOrEmpty(_pressedSprite) ? _normalSprite : _pressedSprite);
                break;
            case State.Disabled:
                ApplySprite(string.IsNullOrEmpty(_disabledSprite) ? _normalSprite : _disabledSprite);
                break;
            default:
                ApplySprite(_normalSprite);
                break;
        }
    }

    /// <summary>
    /// NGUI click message: flips or sets the check for check and radio buttons, then runs onClick
    /// with current set to this button. Nothing happens while the button is disabled or a click
    /// handler of another button is running.
    /// </summary>
    protected virtual void OnClick()
    {
        if (current != null || !isEnabled || m_buttonType == Type.IgnoreEvent)
        {
            return;
        }

        if (m_buttonType == Type.CheckButton)
        {
            IsChecked = !IsChecked;
        }
        else if (m_buttonType == Type.RadioButton)
        {
            IsChecked = true;
        }

        current = this;
        try
        {
            EventDelegate.Execute(onClick);
        }
        finally
        {
            current = null;
        }
    }

    private void ApplySprite(string spriteName)
    {
        if (string.IsNullOrEmpty(spriteName))
        {
            return;
        }

        var target = sprite;
        if (target == null)
        {
            target = (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UISprite>();
        }

        if (target != null)
        {
            target.spriteName = spriteName;
        }
    }
}
