// Stand-in for the NGUI asset's TweenColor, written from the program's calls: tweens the color of the widget
// on its object.
using UnityEngine;

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    private UIWidget _widget;

    private UIWidget Widget
    {
        get
        {
            if (_widget == null) _widget = GetComponent<UIWidget>();
            return _widget;
        }
    }

    public Color value
    {
        get => Widget != null ? Widget.color : from;
        set
        {
            if (Widget != null) Widget.color = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished) => value = Color.Lerp(from, to, factor);

    /// <summary>Tweens the object's widget from its present color to <paramref name="color"/>; a duration of 0 sets it at once.</summary>
    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        var comp = Begin<TweenColor>(go, duration);
        comp.from = comp.value;
        comp.to = color;
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}
