// Stand-in for the NGUI asset's UIProgressBar, written from the program's calls: a value from 0 to 1 (in steps
// when numberOfSteps is set) shown by a foreground widget; onChange runs with UIProgressBar.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
    public enum FillDirection
    {
        LeftToRight,
        RightToLeft,
        BottomToTop,
        TopToBottom,
    }

    public delegate void OnDragFinished();

    public static UIProgressBar current;

    public OnDragFinished onDragFinished;
    public Transform thumb;
    public UIWidget foregroundWidget;
    public UIWidget backgroundWidget;
    public FillDirection fillDirection = FillDirection.LeftToRight;
    public int numberOfSteps;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] protected float mValue = 1f;
    [System.NonSerialized] protected bool mStarted;

    public float value
    {
        get => numberOfSteps > 1 ? Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1) : mValue;
        set => Set(value, true);
    }

    /// <summary>True once Start ran: from then on values set are shown and reported.</summary>
    public bool IsUpdated => mStarted;

    public void Start()
    {
        if (mStarted) return;
        mStarted = true;
        ForceUpdate();
    }

    /// <summary>Sets the value (clamped to 0..1); onChange runs when it changed and notify is set.</summary>
    public void Set(float val, bool notify = true)
    {
        val = Mathf.Clamp01(val);
        if (mValue == val) return;
        var before = value;
        mValue = val;
        ForceUpdate();
        if (notify && before != value && current == null)
        {
            current = this;
            try
            {
                EventDelegate.Execute(onChange);
            }
            finally
            {
                current = null;
            }
        }
    }

    /// <summary>Shows the value: the foreground widget fills that part of the bar.</summary>
    public virtual void ForceUpdate()
    {
        if (foregroundWidget is UIBasicSprite sprite && sprite.type == UIBasicSprite.Type.Filled) sprite.fillAmount = value;
    }

    /// <summary>Ends a drag of the bar: onDragFinished runs.</summary>
    protected virtual void OnPress(bool pressed)
    {
        if (!pressed) onDragFinished?.Invoke();
    }
}
