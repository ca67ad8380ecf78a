// Stand-in for the NGUI asset's UIScrollView, written from the program's calls: moves its content (its transform,
// with the panel's clip offset moving the other way, so the view stays put) within the bounds of the widgets
// under it, and keeps its scroll bars in step.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
        Unrestricted,
        Custom,
    }

    public enum DragEffect
    {
        None,
        Momentum,
        MomentumAndSpring,
    }

    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    public DragEffect dragEffect = DragEffect.MomentumAndSpring;
    public Vector2 customMovement = new Vector2(1f, 0f);
    public float scrollWheelFactor = 0.25f;
    public bool restrictWithinPanel = true;
    public bool disableDragIfFits;
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;

    public OnDragNotification onDragStarted;
    public OnDragNotification onDragFinished;
    public OnDragNotification onMomentumMove;
    public OnDragNotification onStoppedMoving;

    private UIPanel _panel;
    private Bounds _bounds;
    private bool _calculatedBounds;
    private bool _ignoreCallbacks;

    public UIPanel panel
    {
        get
        {
            if (_panel == null) _panel = GetComponent<UIPanel>();
            return _panel;
        }
    }

    public bool canMoveHorizontally => movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f);

    public bool canMoveVertically => movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f);

    /// <summary>Bounds of the content in the panel's space.</summary>
    public Bounds bounds
    {
        get
        {
            if (!_calculatedBounds)
            {
                _calculatedBounds = true;
                _bounds = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
            }
            return _bounds;
        }
    }

    public void InvalidateBounds() => _calculatedBounds = false;

    private Vector4 ClipRegion => panel != null ? panel.finalClipRegion : Vector4.zero;

    /// <summary>Moves the content by the amount (in the panel's space), keeping the view still.</summary>
    public virtual void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        if (panel != null)
        {
            var co = panel.clipOffset;
            co.x -= relative.x;
            co.y -= relative.y;
            panel.clipOffset = co;
        }
        UpdateScrollbars(false);
    }

    public void MoveAbsolute(Vector3 absolute)
    {
        var a = transform.InverseTransformPoint(absolute);
        var b = transform.InverseTransformPoint(Vector3.zero);
        MoveRelative(a - b);
    }

    /// <summary>Puts the content at its start (top-left).</summary>
    public void ResetPosition()
    {
        InvalidateBounds();
        SetDragAmount(0f, 0f, false);
        SetDragAmount(0f, 0f, true);
    }

    /// <summary>Moves the content so that the view shows the fraction (0..1 horizontally and vertically) of what there is to scroll.</summary>
    public virtual void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        var b = bounds;
        var clip = ClipRegion;
        var hx = clip.z * 0.5f;
        var hy = clip.w * 0.5f;
        var left = b.min.x + hx;
        var right = b.max.x - hx;
        var bottom = b.min.y + hy;
        var top = b.max.y - hy;
        var cx = clip.x;
        var cy = clip.y;
        if (canMoveHorizontally) cx = right > left ? Mathf.Lerp(left, right, x) : (b.min.x + b.max.x) * 0.5f;
        if (canMoveVertically) cy = top > bottom ? Mathf.Lerp(top, bottom, y) : (b.min.y + b.max.y) * 0.5f;
        // The clip centre moves to (cx, cy) in the content's space: the content moves the other way.
        MoveRelative(new Vector3(clip.x - cx, clip.y - cy, 0f));
        if (updateScrollbars) UpdateScrollbars(false);
    }

    public void UpdateScrollbars() => UpdateScrollbars(true);

    /// <summary>Sets the scroll bars' values (and sizes) from where the view is within the content.</summary>
    public virtual void UpdateScrollbars(bool recalculateBounds)
    {
        if (recalculateBounds) InvalidateBounds();
        if (_ignoreCallbacks) return;
        var b = bounds;
        var clip = ClipRegion;
        _ignoreCallbacks = true;
        try
        {
            if (horizontalScrollBar != null) SetBar(horizontalScrollBar, b.min.x, b.max.x, clip.x - clip.z * 0.5f, clip.x + clip.z * 0.5f, false);
            if (verticalScrollBar != null) SetBar(verticalScrollBar, b.min.y, b.max.y, clip.y - clip.w * 0.5f, clip.y + clip.w * 0.5f, true);
        }
        finally
        {
            _ignoreCallbacks = false;
        }
    }

    private static void SetBar(UIProgressBar bar, float contentMin, float contentMax, float viewMin, float viewMax, bool inverted)
    {
        var contentSize = contentMax - contentMin;
        var viewSize = viewMax - viewMin;
        var scrollable = contentSize - viewSize;
        if (bar is UIScrollBar sb) sb.barSize = contentSize > 0f ? Mathf.Clamp01(viewSize / contentSize) : 1f;
        if (scrollable <= 0f)
        {
            bar.value = 0f;
            return;
        }
        var amount = inverted ? (contentMax - viewMax) / scrollable : (viewMin - contentMin) / scrollable;
        bar.value = Mathf.Clamp01(amount);
    }

    /// <summary>Moves the content to where the scroll bars say.</summary>
    public virtual void UpdatePosition()
    {
        if (_ignoreCallbacks) return;
        _ignoreCallbacks = true;
        try
        {
            var x = horizontalScrollBar != null ? horizontalScrollBar.value : 0f;
            var y = verticalScrollBar != null ? verticalScrollBar.value : 0f;
            SetDragAmount(x, y, false);
        }
        finally
        {
            _ignoreCallbacks = false;
        }
    }

    /// <summary>Scrolls by a wheel delta: positive moves the view up (or left).</summary>
    public void Scroll(float delta)
    {
        if (!enabled || !gameObject.activeInHierarchy || scrollWheelFactor == 0f) return;
        var amount = delta * scrollWheelFactor * 100f;
        var move = canMoveVertically ? new Vector3(0f, -amount, 0f) : new Vector3(amount, 0f, 0f);
        MoveRelative(move);
        if (restrictWithinPanel) RestrictWithinBounds();
        onMomentumMove?.Invoke();
    }

    /// <summary>Keeps the view within the content: moves it back when it went past an edge.</summary>
    public bool RestrictWithinBounds()
    {
        var b = bounds;
        var clip = ClipRegion;
        var offset = Vector3.zero;
        var minX = clip.x - clip.z * 0.5f;
        var maxX = clip.x + clip.z * 0.5f;
        var minY = clip.y - clip.w * 0.5f;
        var maxY = clip.y + clip.w * 0.5f;
        if (canMoveHorizontally) offset.x = b.size.x <= clip.z ? minX - b.min.x : b.min.x > minX ? minX - b.min.x : b.max.x < maxX ? maxX - b.max.x : 0f;
        if (canMoveVertically) offset.y = b.size.y <= clip.w ? maxY - b.max.y : b.max.y < maxY ? maxY - b.max.y : b.min.y > minY ? minY - b.min.y : 0f;
        if (offset.sqrMagnitude < 0.0001f) return false;
        MoveRelative(offset);
        return true;
    }

    protected virtual void OnEnable()
    {
        if (horizontalScrollBar != null) EventDelegate.Add(horizontalScrollBar.onChange, OnScrollBar);
        if (verticalScrollBar != null) EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
    }

    protected virtual void OnDisable()
    {
        if (horizontalScrollBar != null) EventDelegate.Remove(horizontalScrollBar.onChange, OnScrollBar);
        if (verticalScrollBar != null) EventDelegate.Remove(verticalScrollBar.onChange, OnScrollBar);
    }

    private void OnScrollBar() => UpdatePosition();

    /// <summary>Drags the content with the mouse.</summary>
    public void Drag(Vector2 delta)
    {
        var move = new Vector3(canMoveHorizontally ? delta.x : 0f, canMoveVertically ? delta.y : 0f, 0f);
        if (movement == Movement.Custom) move = new Vector3(delta.x * customMovement.x, delta.y * customMovement.y, 0f);
        MoveRelative(move);
        if (restrictWithinPanel) RestrictWithinBounds();
        onMomentumMove?.Invoke();
    }
}
