/*
 * Tints a target object through four interaction states (normal, hover, pressed, disabled) by
 * starting TweenColor tweens toward a per-state color. OnInit takes the resting color from a
 * UIWidget, Renderer material or Light on tweenTarget, falling back to this GameObject. The hover,
 * press and drag handlers turn input into a State and pass it to SetState. SetState folds in the
 * checked flag for radio and check buttons, and calls UpdateColor only when the stored state
 * really changes. UpdateColor then tweens the main target and the optional secondary target to the
 * color for that state.
 */
using UnityEngine;

[AddComponentMenu("SB/SB Button Color")]
[ExecuteInEditMode]
public class SBButtonColor : UIWidgetContainer
{
    public enum State
    {
        Normal = 0,
        Hover = 1,
        Pressed = 2,
        Disabled = 3
    }

    /// <summary>
    /// IgnoreEvent makes the hover, press and drag handlers do nothing, but SetState still works
    /// when called directly. RadioButton and CheckButton behave the same inside SetState.
    /// </summary>
    public enum Type
    {
        Button = 0,
        RadioButton = 1,
        CheckButton = 2,
        IgnoreEvent = 3
    }

    public Color hover = new Color(0.88235295f, 0.78431374f, 0.5882353f, 1f);

    public Color pressed = new Color(0.7176471f, 0.6392157f, 0.48235294f, 1f);

    public Color disabledColor = Color.grey;

    /// <summary>
    /// OnInit fills this with this GameObject when it is empty. OnInit clears it again if the
    /// object has no UIWidget, Renderer or Light to read a color from.
    /// </summary>
    public GameObject tweenTarget;

    /// <summary>
    /// Tweened to the same state color as tweenTarget, but it is never read for the default color
    /// and is not snapped when a change is instant.
    /// </summary>
    public GameObject tweenTarget_sub;

    public Type m_buttonType;

    public bool m_isChecked;

    /// <summary>
    /// Shown or hidden to match m_isChecked on each SetState call, for radio and check buttons
    /// only.
    /// </summary>
    public GameObject checkMarkTarget;

    public bool isMenualMode;

    /// <summary>
    /// Passed as the tween length to every TweenColor.Begin call in UpdateColor.
    /// </summary>
    public float duration;

    /// <summary>
    /// The default color captured by the first successful OnInit; ResetDefaultColor restores it.
    /// </summary>
    [System.NonSerialized]
    protected Color mStartingColor;

    [System.NonSerialized]
    protected Color mDefaultColor;

    [System.NonSerialized]
    protected bool mInitDone;

    [System.NonSerialized]
    protected UIWidget mWidget;

    /// <summary>
    /// Starts as Normal, the enum's zero value, so a first SetState(Normal) finds no change and
    /// starts no tween.
    /// </summary>
    [System.NonSerialized]
    protected State mState;

    public bool IsChecked
    {
        get
        {
            return m_isChecked;
        }
        // The setter always re-runs SetState, even when the value is unchanged, so the check mark
        // and the tint are synced again. Unchecking while Pressed drops the button to Normal.
        // Checking while Normal lets SetState turn Normal into Pressed for radio and check types.
        set
        {
            if (m_isChecked != value)
            {
                m_isChecked = value;
            }
            if (!m_isChecked && mState == State.Pressed)
            {
                SetState(State.Normal, false);
            }
            else
            {
                SetState(mState, false);
            }
        }
    }

    public State state
    {
        get
        {
            return mState;
        }
        set
        {
            SetState(value, false);
        }
    }

    public Color defaultColor
    {
        get
        {
            if (!mInitDone)
            {
                OnInit();
            }

            return mDefaultColor;
        }
        set
        {
            if (!mInitDone)
            {
                OnInit();
            }

            mDefaultColor = value;
            // mState is set to Disabled for a moment so that SetState sees a change and re-tweens
            // to the new default. If the button was already Disabled, nothing is re-tweened.
            State state = mState;
            mState = State.Disabled;
            SetState(state, false);
        }
    }

    public virtual bool isEnabled
    {
        get
        {
            return enabled;
        }
        set
        {
            enabled = value;
        }
    }

    /// <summary>
    /// Uses the defaultColor setter, so the button is re-tinted at once with the captured starting
    /// color.
    /// </summary>
    public void ResetDefaultColor()
    {
        defaultColor = mStartingColor;
    }

    /// <summary>
    /// Reads the target's current color as the default now, if that hasn't happened yet, so the
    /// color is taken before any tween changes it.
    /// </summary>
    public void CacheDefaultColor()
    {
        if (!mInitDone)
        {
            OnInit();
        }
    }

    private void Start()
    {
        if (!mInitDone)
        {
            OnInit();
        }
        if (!isEnabled)
        {
            SetState(State.Disabled, true);
        }
    }

    protected virtual void OnInit()
    {
        mInitDone = true;
        if (tweenTarget == null)
        {
            tweenTarget = gameObject;
        }
        if (tweenTarget != null)
        {
            mWidget = tweenTarget.GetComponent<UIWidget>();
        }
        if (mWidget != null)
        {
            mDefaultColor = mWidget.color;
            mStartingColor = mDefaultColor;
            return;
        }
        if (tweenTarget != null)
        {
            Renderer renderer = tweenTarget.GetComponent<Renderer>();
            if (renderer != null)
            {
                // During play, renderer.material reads a per-object material instance. In the
                // editor, sharedMaterial is read instead, so that no material instance is created
                // outside play mode.
                mDefaultColor = (Application.isPlaying ? renderer.material.color : renderer.sharedMaterial.color);
                mStartingColor = mDefaultColor;
                return;
            }
            Light light = tweenTarget.GetComponent<Light>();
            if (light != null)
            {
                mDefaultColor = light.color;
                mStartingColor = mDefaultColor;
                return;
            }
            // With no color source, init is marked not done. Each later handler calls OnInit
            // again, which sets tweenTarget back to this GameObject and searches once more.
            tweenTarget = null;
            mInitDone = false;
        }
    }

    /// <summary>
    /// On re-enable, the hover state is synced again from the highlight, a checked button gets its
    /// color back, and a touch that is already on this object is replayed as a press or a hover.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (mInitDone)
        {
            OnHover(UICamera.IsHighlighted(gameObject));
        }
        if (IsChecked)
        {
            UpdateColor(false);
        }

        if (UICamera.currentTouch != null)
        {
            if (UICamera.currentTouch.pressed == gameObject)
            {
                OnPress(true);
            }
            else if (UICamera.currentTouch.current == gameObject)
            {
				OnHover(true);
            }
        }
    }

    protected virtual void OnDisable()
    {
        if (mInitDone && tweenTarget != null)
        {
            SetState(State.Normal, true);
            // The state is reset at once, and then any running tween is stopped at mDefaultColor.
            // So the target shows the default color even when SetState picked Pressed for a
            // checked button.
            TweenColor tweenColor = tweenTarget.GetComponent<TweenColor>();
            if (tweenColor != null)
            {
                tweenColor.value = mDefaultColor;
                tweenColor.enabled = false;
            }
        }
    }

    protected virtual void OnHover(bool isOver)
    {
        if (isEnabled && m_buttonType != Type.IgnoreEvent)
        {
            if (!mInitDone)
            {
                OnInit();
            }
            if (tweenTarget != null)
            {
                State state = (!isOver) ? State.Normal : State.Hover;
                SetState(state, false);
            }
        }
    }

    protected virtual void OnPress(bool isPressed)
    {
        if (isEnabled && UICamera.currentTouch != null && m_buttonType != Type.IgnoreEvent)
        {
            if (!mInitDone)
            {
                OnInit();
            }
            if (tweenTarget != null)
            {
                if (isPressed)
                {
                    SetState(State.Pressed, false);
                }
                else if (UICamera.currentTouch.current == gameObject)
                {
                    if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
                    {
                        SetState(State.Hover, false);
                    }
                    else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == gameObject)
                    {
                        SetState(State.Hover, false);
                    }
                    else
                    {
                        SetState(State.Normal, false);
                    }
                }
                else
                {
                    SetState(State.Normal, false);
                }
            }
        }
    }

    protected virtual void OnDragOver()
    {
        if (isEnabled && m_buttonType != Type.IgnoreEvent)
        {
            if (!mInitDone)
            {
                OnInit();
            }
            if (tweenTarget != null)
            {
                SetState(State.Pressed, false);
            }
        }
    }

    protected virtual void OnDragOut()
    {
        if (isEnabled && m_buttonType != Type.IgnoreEvent)
        {
            if (!mInitDone)
            {
                OnInit();
            }
            if (tweenTarget != null)
            {
                SetState(State.Normal, false);
            }
        }
    }

    /// <summary>
    /// For radio and check types, Normal is shown as Pressed while checked. For example, a checked
    /// CheckButton given Normal is stored as Pressed, and if it was already Pressed no tween
    /// starts. The check mark is updated before that comparison, so it is refreshed even when the
    /// state does not change.
    /// </summary>
    public virtual void SetState(State state, bool instant = false)
    {
        if (m_buttonType == Type.RadioButton || m_buttonType == Type.CheckButton)
        {
            if (state == State.Normal && m_isChecked)
            {
                state = State.Pressed;
            }
            if (checkMarkTarget != null)
            {
                checkMarkTarget.SetActive(m_isChecked);
            }
        }
        if (!mInitDone)
        {
            mInitDone = true;
            OnInit();
        }
        if (mState != state)
        {
            mState = state;
            UpdateColor(instant);
        }
    }

    /// <summary>
    /// Normal falls to the default branch and uses mDefaultColor. The instant flag affects only
    /// tweenTarget; tweenTarget_sub always animates over the full duration.
    /// </summary>
    public void UpdateColor(bool instant)
    {
        TweenColor tweenColor;
        if (tweenTarget != null)
        {
            switch (mState)
            {
            case State.Hover:
                tweenColor = TweenColor.Begin(tweenTarget, duration, hover);
                break;
            case State.Pressed:
                tweenColor = TweenColor.Begin(tweenTarget, duration, pressed);
                break;
            case State.Disabled:
                tweenColor = TweenColor.Begin(tweenTarget, duration, disabledColor);
                break;
            default:
                tweenColor = TweenColor.Begin(tweenTarget, duration, mDefaultColor);
                break;
            }
            if (instant && tweenColor != null)
            {
                tweenColor.value = tweenColor.to;
                tweenColor.enabled = false;
            }
        }

        if (tweenTarget_sub != null)
        {
            switch (mState)
            {
                case State.Hover:
                    tweenColor = TweenColor.Begin(tweenTarget_sub, duration, hover);
                    break;
                case State.Pressed:
                    tweenColor = TweenColor.Begin(tweenTarget_sub, duration, pressed);
                    break;
                case State.Disabled:
                    tweenColor = TweenColor.Begin(tweenTarget_sub, duration, disabledColor);
                    break;
                default:
                    tweenColor = TweenColor.Begin(tweenTarget_sub, duration, mDefaultColor);
                    break;
            }
        }
    }
}
