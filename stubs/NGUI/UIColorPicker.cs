// Stand-in for the NGUI asset's UIColorPicker, written from the program's calls: a colour field over the widget on
// this object. Across (x 0..1) is the hue; up the lower half the brightness rises from black to the full colour,
// up the upper half the saturation falls to white. Pressing or dragging on it picks the colour under the pointer
// (onPoint); value changes run onChange; the selection widget marks the picked point.
using System.Collections.Generic;
using UnityEngine;

public class UIColorPicker : MonoBehaviour
{
    public static UIColorPicker current;

    public UIWidget selectionWidget;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onPoint = new List<EventDelegate>();

    [SerializeField] private Color mValue = Color.white;

    public Color value
    {
        get => mValue;
        set
        {
            if (mValue == value) return;
            mValue = value;
            Run(onChange);
        }
    }

    /// <summary>The colour at (x, y) of the field, both 0..1 from the bottom-left.</summary>
    public static Color Sample(float x, float y)
    {
        x = Mathf.Clamp01(x);
        y = Mathf.Clamp01(y);
        var hue = x >= 1f ? 0f : x;
        if (y <= 0.5f) return Color.HSVToRGB(hue, 1f, y * 2f);
        return Color.HSVToRGB(hue, 1f - (y - 0.5f) * 2f, 1f);
    }

    /// <summary>Where the colour lies on the field: the inverse of Sample.</summary>
    public static Vector2 FindPoint(Color c)
    {
        Color.RGBToHSV(c, out var h, out var s, out var v);
        var y = v < 1f - 1e-4f ? v * 0.5f : 0.5f + (1f - s) * 0.5f;
        return new Vector2(h, y);
    }

    /// <summary>Shows the colour: the marker moves to its point and the value becomes the colour.</summary>
    public void Select(Color c)
    {
        var p = FindPoint(c);
        PlaceSelection(p);
        value = c;
    }

    /// <summary>Picks the colour at the field point (0..1 from the bottom-left).</summary>
    public void Select(Vector2 point)
    {
        PlaceSelection(point);
        value = Sample(point.x, point.y);
    }

    private void PlaceSelection(Vector2 point)
    {
        var widget = GetComponent<UIWidget>();
        if (selectionWidget == null || widget == null) return;
        var c = widget.localCorners;
        var local = new Vector3(Mathf.Lerp(c[0].x, c[2].x, point.x), Mathf.Lerp(c[0].y, c[2].y, point.y), 0f);
        var world = transform.TransformPoint(local);
        var parent = selectionWidget.transform.parent;
        var lp = parent != null ? parent.InverseTransformPoint(world) : world;
        lp.z = selectionWidget.transform.localPosition.z;
        selectionWidget.transform.localPosition = lp;
    }

    protected virtual void OnPress(bool pressed)
    {
        if (pressed && enabled) PickAt(UICamera.lastWorldPosition);
    }

    protected virtual void OnDrag(Vector2 delta)
    {
        if (enabled) PickAt(UICamera.lastWorldPosition);
    }

    private void PickAt(Vector3 worldPos)
    {
        var widget = GetComponent<UIWidget>();
        if (widget == null) return;
        var local = transform.InverseTransformPoint(worldPos);
        var c = widget.localCorners;
        var x = Mathf.InverseLerp(c[0].x, c[2].x, local.x);
        var y = Mathf.InverseLerp(c[0].y, c[2].y, local.y);
        Select(new Vector2(x, y));
        Run(onPoint);
    }

    private void Run(List<EventDelegate> list)
    {
        var previous = current;
        current = this;
        try
        {
            EventDelegate.Execute(list);
        }
        finally
        {
            current = previous;
        }
    }
}
