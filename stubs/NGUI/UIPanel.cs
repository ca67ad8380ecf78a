// Stand-in for the NGUI asset's UIPanel, written from the program's calls: the container of widgets, with a depth
// and a clipping region (center and size, shifted by clipOffset) that scroll views move.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
    public enum Clipping
    {
        None,
        TextureMask,
        SoftClip,
        ConstrainButDontClip,
    }

    public static readonly List<UIPanel> list = new List<UIPanel>();

    [SerializeField] private float mAlpha = 1f;
    [SerializeField] private int mDepth;
    [SerializeField] private Clipping mClipping = Clipping.None;
    [SerializeField] private Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] private Vector2 mClipSoftness = new Vector2(4f, 4f);
    [SerializeField] private Vector2 mClipOffset = Vector2.zero;

    public int sortingOrder;

    public override float alpha
    {
        get => mAlpha;
        set => mAlpha = Mathf.Clamp01(value);
    }

    public int depth
    {
        get => mDepth;
        set => mDepth = value;
    }

    public Clipping clipping
    {
        get => mClipping;
        set => mClipping = value;
    }

    public bool hasClipping => mClipping == Clipping.SoftClip || mClipping == Clipping.TextureMask;

    /// <summary>The clip region before the offset: center x, y and width, height.</summary>
    public Vector4 baseClipRegion
    {
        get => mClipRange;
        set => mClipRange = value;
    }

    /// <summary>The clip region with the offset applied.</summary>
    public Vector4 finalClipRegion => new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);

    public Vector2 clipOffset
    {
        get => mClipOffset;
        set => mClipOffset = value;
    }

    public Vector2 clipSoftness
    {
        get => mClipSoftness;
        set => mClipSoftness = value;
    }

    /// <summary>Width of the visible region: the clip region's, or the screen's for a panel that does not clip.</summary>
    public float width => GetViewSize().x;

    public float height => GetViewSize().y;

    public Vector2 GetViewSize()
    {
        if (mClipping != Clipping.None) return new Vector2(mClipRange.z, mClipRange.w);
        var root = GetComponentInParent<UIRoot>();
        var adjustment = root != null ? root.pixelSizeAdjustment : 1f;
        return new Vector2(Screen.width * adjustment, Screen.height * adjustment);
    }

    public override Vector3[] localCorners
    {
        get
        {
            var size = GetViewSize();
            var center = mClipping != Clipping.None ? new Vector2(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y) : Vector2.zero;
            var x0 = center.x - size.x * 0.5f;
            var y0 = center.y - size.y * 0.5f;
            var x1 = x0 + size.x;
            var y1 = y0 + size.y;
            return new[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
        }
    }

    protected override void OnEnable()
    {
        if (!list.Contains(this)) list.Add(this);
        base.OnEnable();
    }

    protected virtual void OnDisable() => list.Remove(this);

    /// <summary>Anchors move the clip region's edges (a panel that does not clip is placed by its transform).</summary>
    protected override void OnAnchor()
    {
        var p = transform.localPosition;
        var corners = localCorners;
        var current = new Vector4(p.x + corners[0].x, p.x + corners[2].x, p.y + corners[0].y, p.y + corners[2].y);
        var sides = ResolveSides(current);
        if (mClipping == Clipping.None)
        {
            transform.localPosition = new Vector3((sides.x + sides.y) * 0.5f, (sides.z + sides.w) * 0.5f, p.z);
            return;
        }
        var w = sides.y - sides.x;
        var h = sides.w - sides.z;
        var cx = (sides.x + sides.y) * 0.5f - p.x - mClipOffset.x;
        var cy = (sides.z + sides.w) * 0.5f - p.y - mClipOffset.y;
        mClipRange = new Vector4(cx, cy, w, h);
    }

    /// <summary>True when the world point lies inside the clip region (always for a panel that does not clip).</summary>
    public bool IsVisible(Vector3 worldPos)
    {
        if (mClipping == Clipping.None) return true;
        var corners = worldCorners;
        return worldPos.x >= corners[0].x && worldPos.x <= corners[2].x && worldPos.y >= corners[0].y && worldPos.y <= corners[2].y;
    }
}
