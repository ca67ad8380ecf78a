// Stand-in for the NGUI asset's UIDragResize, written from the program's calls: dragging this handle resizes the
// target widget from the side (pivot) the handle sits on, within the min/max sizes. OnDraggedEvent follows each drag.
using System;
using UnityEngine;

public class UIDragResize : MonoBehaviour
{
    public UIWidget target;
    public UIWidget.Pivot pivot = UIWidget.Pivot.BottomRight;
    public int minWidth = 100;
    public int minHeight = 100;
    public int maxWidth = 100000;
    public int maxHeight = 100000;
    public bool updateAnchors;
    public bool maintainRatio;

    public event Action OnDraggedEvent;

    private bool _dragging;

    protected virtual void OnDragStart()
    {
        _dragging = target != null;
    }

    protected virtual void OnDrag(Vector2 delta)
    {
        if (!_dragging || target == null) return;
        var root = NGUITools.FindInParents<UIRoot>(target.gameObject);
        var scale = root != null ? root.pixelSizeAdjustment : 1f;
        // The size changes by each drag message's screen delta, scaled by the root's
        // pixelSizeAdjustment and rounded per event, while NGUI's UIDragResize projects the
        // pointer onto the widget's plane and resizes from the position and size it stored at drag
        // start.
        var dx = Mathf.RoundToInt(delta.x * scale);
        var dy = Mathf.RoundToInt(delta.y * scale);
        var po = NGUIMath.GetPivotOffset(pivot);
        // The handle's side moves; the opposite side stays.
        var left = po.x < 0.25f ? dx : 0;
        var right = po.x > 0.75f ? dx : 0;
        var bottom = po.y < 0.25f ? dy : 0;
        var top = po.y > 0.75f ? dy : 0;
        AdjustWidget(target, left, bottom, right, top);
        if (updateAnchors) target.UpdateAnchors();
        OnDraggedEvent?.Invoke();
    }

    protected virtual void OnDragEnd()
    {
        _dragging = false;
    }

    private void AdjustWidget(UIWidget w, int left, int bottom, int right, int top)
    {
        var corners = w.localCorners;
        var x0 = corners[0].x + left;
        var x1 = corners[2].x + right;
        var y0 = corners[0].y + bottom;
        var y1 = corners[2].y + top;
        var width = Mathf.Clamp(Mathf.RoundToInt(x1 - x0), minWidth, maxWidth);
        var height = Mathf.Clamp(Mathf.RoundToInt(y1 - y0), minHeight, maxHeight);
        if (maintainRatio && w.height > 0)
        {
            var ratio = (float)w.width / w.height;
            if (left != 0 || right != 0) height = Mathf.Clamp(Mathf.RoundToInt(width / ratio), minHeight, maxHeight);
            else width = Mathf.Clamp(Mathf.RoundToInt(height * ratio), minWidth, maxWidth);
        }
        // Keep the side opposite the handle where it was.
        var fixedX = left != 0 ? corners[2].x : corners[0].x;
        var fixedY = bottom != 0 ? corners[2].y : corners[0].y;
        var newX0 = left != 0 ? fixedX - width : fixedX;
        var newY0 = bottom != 0 ? fixedY - height : fixedY;
        var po = w.pivotOffset;
        var localPivot = new Vector3(newX0 + po.x * width, newY0 + po.y * height, 0f);
        var t = w.transform;
        t.localPosition += Vector3.Scale(localPivot, t.localScale);
        w.SetDimensions(width, height);
    }
}
