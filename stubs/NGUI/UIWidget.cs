// Stand-in for the NGUI asset's UIWidget, written from the program's calls: a rectangle (width, height, pivot,
// depth, color) placed by its transform. Nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    public delegate void OnDimensionsChanged();

    public OnDimensionsChanged onChange;

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;

    public bool autoResizeBoxCollider;

    public Color color
    {
        get => mColor;
        set
        {
            if (mColor == value) return;
            mColor = value;
            MarkAsChanged();
        }
    }

    public override float alpha
    {
        get => mColor.a;
        set
        {
            var c = mColor;
            c.a = value;
            color = c;
        }
    }

    /// <summary>The alpha multiplied by the alphas of the panels above.</summary>
    public float finalAlpha
    {
        get
        {
            var a = mColor.a;
            for (var p = panel; p != null; p = p.transform.parent != null ? p.transform.parent.GetComponentInParent<UIPanel>() : null) a *= p.alpha;
            return a;
        }
    }

    public bool isVisible => enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f;

    public virtual Pivot pivot
    {
        get => mPivot;
        set
        {
            if (mPivot == value) return;
            // The rectangle stays where it is: the transform moves to the new pivot point.
            var before = worldCorners[0];
            mPivot = value;
            var after = worldCorners[0];
            transform.position += before - after;
            MarkAsChanged();
        }
    }

    public Vector2 pivotOffset => NGUIMath.GetPivotOffset(mPivot);

    public int depth
    {
        get => mDepth;
        set
        {
            if (mDepth == value) return;
            mDepth = value;
            MarkAsChanged();
        }
    }

    public int minWidth => 2;

    public int minHeight => 2;

    public int width
    {
        get => mWidth;
        set => SetDimensions(value, mHeight);
    }

    public int height
    {
        get => mHeight;
        set => SetDimensions(mWidth, value);
    }

    public Vector2 localSize => new Vector2(mWidth, mHeight);

    public Vector3 localCenter
    {
        get
        {
            var c = localCorners;
            return Vector3.Lerp(c[0], c[2], 0.5f);
        }
    }

    public Vector3 worldCenter => transform.TransformPoint(localCenter);

    public override Vector3[] localCorners
    {
        get
        {
            var offset = pivotOffset;
            var x0 = -offset.x * mWidth;
            var y0 = -offset.y * mHeight;
            var x1 = x0 + mWidth;
            var y1 = y0 + mHeight;
            return new[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
        }
    }

    public virtual Texture mainTexture
    {
        get => null;
        set { }
    }

    /// <summary>The panel the widget is in: the nearest one above it.</summary>
    public UIPanel panel => GetComponentInParent<UIPanel>();

    /// <summary>The camera of the UI that shows this widget (the first UICamera's), used to map its corners to the screen.</summary>
    public Camera anchorCamera => UICamera.mainCamera;

    /// <summary>True once the widget's Start ran; before that its anchors are applied at its first update.</summary>
    public bool StartHasBeenCalled => mStarted;

    public virtual void SetDimensions(int w, int h)
    {
        w = Mathf.Max(w, minWidth);
        h = Mathf.Max(h, minHeight);
        if (mWidth == w && mHeight == h) return;
        mWidth = w;
        mHeight = h;
        if (autoResizeBoxCollider) ResizeCollider();
        MarkAsChanged();
        onChange?.Invoke();
    }

    public virtual void MarkAsChanged()
    {
    }

    /// <summary>Updates the anchors at the next update whatever the update mode.</summary>
    public void ForceToUpdateAnchorsInNextUpdate() => mForceAnchorUpdate = true;

    /// <summary>Places the widget so that its rectangle is (x, y, width, height) in the parent's space, x/y being the bottom-left corner.</summary>
    public void SetRect(float x, float y, float width, float height)
    {
        var offset = pivotOffset;
        var w = Mathf.FloorToInt(width + 0.5f);
        var h = Mathf.FloorToInt(height + 0.5f);
        var px = Mathf.Lerp(x, x + width, offset.x);
        var py = Mathf.Lerp(y, y + height, offset.y);
        transform.localPosition = new Vector3(Mathf.FloorToInt(px + 0.5f), Mathf.FloorToInt(py + 0.5f), transform.localPosition.z);
        SetDimensions(w, h);
        if (isAnchored)
        {
            // The anchors keep the new rectangle: their offsets become the distances to the targets.
            var space = transform.parent;
            if (leftAnchor.target != null) leftAnchor.absolute = Mathf.FloorToInt(x - (leftAnchor.Resolve(space, true) - leftAnchor.absolute) + 0.5f);
            if (rightAnchor.target != null) rightAnchor.absolute = Mathf.FloorToInt(x + width - (rightAnchor.Resolve(space, true) - rightAnchor.absolute) + 0.5f);
            if (bottomAnchor.target != null) bottomAnchor.absolute = Mathf.FloorToInt(y - (bottomAnchor.Resolve(space, false) - bottomAnchor.absolute) + 0.5f);
            if (topAnchor.target != null) topAnchor.absolute = Mathf.FloorToInt(y + height - (topAnchor.Resolve(space, false) - topAnchor.absolute) + 0.5f);
        }
    }

    protected override void OnAnchor()
    {
        var corners = localCorners;
        var p = transform.localPosition;
        var s = transform.localScale;
        var current = new Vector4(p.x + corners[0].x * s.x, p.x + corners[2].x * s.x, p.y + corners[0].y * s.y, p.y + corners[2].y * s.y);
        var sides = ResolveSides(current);
        var w = Mathf.FloorToInt((sides.y - sides.x) / (s.x != 0f ? s.x : 1f) + 0.5f);
        var h = Mathf.FloorToInt((sides.w - sides.z) / (s.y != 0f ? s.y : 1f) + 0.5f);
        var offset = pivotOffset;
        transform.localPosition = new Vector3(Mathf.Lerp(sides.x, sides.y, offset.x), Mathf.Lerp(sides.z, sides.w, offset.y), p.z);
        SetDimensions(w, h);
    }

    /// <summary>Fits the BoxCollider on this object to the widget's rectangle.</summary>
    public void ResizeCollider()
    {
        var box = GetComponent<BoxCollider>();
        if (box == null) return;
        box.center = localCenter;
        box.size = new Vector3(mWidth, mHeight, box.size.z);
    }

    /// <summary>Bounds of this widget's rectangle in its own space.</summary>
    public Bounds CalculateBounds() => CalculateBounds(null);

    /// <summary>Bounds of this widget's rectangle in the space of <paramref name="relativeParent"/> (its own space when null).</summary>
    public Bounds CalculateBounds(Transform relativeParent)
    {
        var corners = relativeParent == null ? localCorners : worldCorners;
        var b = new Bounds(relativeParent == null ? corners[0] : relativeParent.InverseTransformPoint(corners[0]), Vector3.zero);
        for (var i = 1; i < 4; i++) b.Encapsulate(relativeParent == null ? corners[i] : relativeParent.InverseTransformPoint(corners[i]));
        return b;
    }
}
