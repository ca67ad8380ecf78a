// Stand-in for the NGUI asset's UIButtonColor, written from the program's calls: tints a target widget by the
// button state (normal, hover, pressed, disabled) as hover and press messages arrive.
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
    public enum State
    {
        Normal,
        Hover,
        Pressed,
        Disabled,
    }

    public GameObject tweenTarget;
    public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
    public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
    public Color disabledColor = Color.grey;
    public float duration = 0.2f;

    [System.NonSerialized] protected Color mDefaultColor;
    [System.NonSerialized] protected bool mInitDone;
    [System.NonSerialized] protected UIWidget mWidget;
    [System.NonSerialized] protected State mState = State.Normal;

    public State state
    {
        get => mState;
        set => SetState(value, false);
    }

    /// <summary>The target's color in the normal state.</summary>
    public Color defaultColor
    {
        get
        {
            if (!mInitDone) OnInit();
            return mDefaultColor;
        }
        set
        {
            if (!mInitDone) OnInit();
            mDefaultColor = value;
            if (mState == State.Normal) ApplyColor(value, true);
        }
    }

    public virtual bool isEnabled
    {
        get => enabled;
        set => enabled = value;
    }

    protected virtual void Awake()
    {
        if (!mInitDone) OnInit();
    }

    protected virtual void OnInit()
    {
        mInitDone = true;
        if (tweenTarget == null) tweenTarget = gameObject;
        mWidget = tweenTarget.GetComponent<UIWidget>();
        mDefaultColor = mWidget != null ? mWidget.color : Color.white;
    }

    protected virtual void OnEnable()
    {
        if (!mInitDone) OnInit();
        SetState(UICamera.IsHighlighted(gameObject) ? State.Hover : State.Normal, true);
    }

    protected virtual void OnDisable()
    {
        if (mInitDone && tweenTarget != null) SetState(State.Normal, true);
    }

    protected virtual void OnHover(bool isOver)
    {
        if (!isEnabled) return;
        SetState(isOver ? State.Hover : State.Normal, false);
    }

    protected virtual void OnPress(bool isPressed)
    {
        if (!isEnabled) return;
        if (isPressed) SetState(State.Pressed, false);
        else SetState(UICamera.IsHighlighted(gameObject) ? State.Hover : State.Normal, false);
    }

    protected virtual void OnDragOver()
    {
        if (isEnabled) SetState(State.Pressed, false);
    }

    protected virtual void OnDragOut()
    {
        if (isEnabled) SetState(State.Normal, false);
    }

    public virtual void SetState(State state, bool instant)
    {
        if (!mInitDone) OnInit();
        mState = state;
        UpdateColor(instant);
    }

    public void UpdateColor(bool instant)
    {
        Color c;
        switch (mState)
        {
            case State.Hover:
                c = hover;
                break;
            case State.Pressed:
                c = pressed;
                break;
            case State.Disabled:
                c = disabledColor;
                break;
            default:
                c = mDefaultColor;
                break;
        }
        ApplyColor(c, instant);
    }

    /// <summary>Tweens the target to the colour, or sets it at once (stopping a running tween).</summary>
    private void ApplyColor(Color c, bool instant)
    {
        if (tweenTarget == null) return;
        if (instant || duration <= 0f)
        {
            var running = tweenTarget.GetComponent<TweenColor>();
            if (running != null) running.enabled = false;
            var widget = tweenTarget.GetComponent<UIWidget>();
            if (widget != null) widget.color = c;
            return;
        }
        TweenColor.Begin(tweenTarget, duration, c);
    }
}
