// Stand-in for the NGUI asset's UIButton, written from the program's calls: a clickable widget whose click runs
// its onClick list (UIButton.current is the button while the list runs).
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
    public static UIButton current;

    public bool dragHighlight;
    public string hoverSprite;
    public string pressedSprite;
    public string disabledSprite;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    /// <summary>Enabled, with its collider on; setting it turns the collider on or off and shows the disabled state.</summary>
    public override bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            var c = GetComponent<Collider>();
            return c == null || c.enabled;
        }
        set
        {
            if (isEnabled == value) return;
            var c = GetComponent<Collider>();
            if (c != null)
            {
                c.enabled = value;
            }
            else
            {
                enabled = value;
            }
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    protected override void OnEnable()
    {
        if (isEnabled) base.OnEnable();
        else SetState(State.Disabled, true);
    }

    protected virtual void OnClick()
    {
        if (current != null || !isEnabled) return;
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
}
