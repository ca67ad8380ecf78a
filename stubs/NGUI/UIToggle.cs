// Stand-in for the NGUI asset's UIToggle, written from the program's calls: an on/off control that a click flips;
// toggles of the same group (non-zero) switch each other off. onChange runs with UIToggle.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
    public static readonly List<UIToggle> list = new List<UIToggle>();
    public static UIToggle current;

    public int group;
    public UIWidget activeSprite;
    public bool startsActive;
    public bool optionCanBeNone;
    public bool instantTween;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    [System.NonSerialized] private bool mIsActive = true;
    [System.NonSerialized] private bool mStarted;

    public bool value
    {
        get => mStarted ? mIsActive : startsActive;
        set
        {
            if (!mStarted) startsActive = value;
            else if (group == 0 || value || optionCanBeNone || !mStarted) Set(value, true);
        }
    }

    public bool isColliderEnabled
    {
        get
        {
            var c = GetComponent<Collider>();
            return c == null || c.enabled;
        }
    }

    public static UIToggle GetActiveToggle(int group)
    {
        foreach (var t in list)
        {
            if (t != null && t.group == group && t.mIsActive) return t;
        }
        return null;
    }

    protected virtual void OnEnable()
    {
        if (!list.Contains(this)) list.Add(this);
    }

    protected virtual void OnDisable() => list.Remove(this);

    protected virtual void Start()
    {
        if (mStarted) return;
        mIsActive = !startsActive;
        mStarted = true;
        Set(startsActive, false);
    }

    protected virtual void OnClick()
    {
        if (enabled && isColliderEnabled && UICamera.currentTouchID != -2) value = !value;
    }

    public void Set(bool state) => Set(state, true);

    /// <summary>Sets the state; turning on switches the group's other toggles off; onChange runs when notify is set.</summary>
    public void Set(bool state, bool notify)
    {
        if (!mStarted)
        {
            mIsActive = state;
            startsActive = state;
            if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
            return;
        }
        if (mIsActive == state) return;
        if (group != 0 && state)
        {
            foreach (var other in list.ToArray())
            {
                if (other != this && other.group == group && other.mIsActive) other.Set(false, notify);
            }
        }
        mIsActive = state;
        // instantTween is ignored in this stub: the sprite's alpha jumps straight to 1 or 0. NGUI
        // fades it with a short alpha tween unless instantTween is set or the toggle is inactive.
        if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
        if (!notify) return;
        var previous = current;
        current = this;
        try
        {
            EventDelegate.Execute(onChange);
        }
        finally
        {
            current = previous;
        }
    }
}
