// Stand-in for the NGUI asset's UIDragObject, written from the program's calls: dragging this object moves the
// target along dragMovement; with restrictWithinPanel the content rectangle is kept inside the panel's region.
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
    public enum DragEffect
    {
        None,
        Momentum,
        MomentumAndSpring,
    }

    public Transform target;
    public UIPanel panelRegion;
    public UIRect contentRect;
    public Vector3 scrollMomentum = Vector3.zero;
    public bool restrictWithinPanel;
    public DragEffect dragEffect = DragEffect.MomentumAndSpring;
    public Vector3 dragMovement = Vector3.one;

    private bool _pressed;

    protected virtual void OnPress(bool pressed)
    {
        _pressed = pressed && enabled && target != null;
    }

    protected virtual void OnDrag(Vector2 delta)
    {
        if (!_pressed || !enabled || target == null) return;
        var root = NGUITools.FindInParents<UIRoot>(target);
        var scale = root != null ? root.pixelSizeAdjustment : 1f;
        var move = Vector3.Scale(new Vector3(delta.x * scale, delta.y * scale, 0f), dragMovement);
        var parent = target.parent;
        if (parent != null) move = parent.TransformVector(move);
        target.position += move;
        if (restrictWithinPanel) ConstrainInVisibleRegion(true, true);
    }

    /// <summary>Moves the target back so that the content rectangle stays inside the panel region along the chosen axes.
    /// Returns true when it moved.</summary>
    public bool ConstrainInVisibleRegion(bool horizontal, bool vertical)
    {
        var panel = panelRegion != null ? panelRegion : target != null ? target.GetComponentInParent<UIPanel>() : null;
        if (panel == null || target == null || contentRect == null) return false;
        var view = panel.worldCorners;
        var content = contentRect.worldCorners;
        var offset = Vector3.zero;
        if (horizontal) offset.x = Fit(content[0].x, content[2].x, view[0].x, view[2].x);
        if (vertical) offset.y = Fit(content[0].y, content[2].y, view[0].y, view[2].y);
        if (offset.sqrMagnitude < 1e-8f) return false;
        target.position += offset;
        return true;
    }

    /// <summary>The shift that keeps [min, max] inside [viewMin, viewMax]; a span larger than the view covers it instead.</summary>
    private static float Fit(float min, float max, float viewMin, float viewMax)
    {
        if (max - min <= viewMax - viewMin)
        {
            if (min < viewMin) return viewMin - min;
            if (max > viewMax) return viewMax - max;
            return 0f;
        }
        if (min > viewMin) return viewMin - min;
        if (max < viewMax) return viewMax - max;
        return 0f;
    }
}
