// Stand-in for the NGUI asset's UIRect, written from the program's calls: the base of widgets and panels, with the
// four side anchors that place a rectangle relative to other objects.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public enum AnchorUpdate
    {
        OnEnable,
        OnUpdate,
        OnStart,
        OnUpdateParentAnchors,
    }

    public delegate void VoidDelegate();

    /// <summary>One side's anchor: a point between the target's two edges (relative 0..1) plus pixels.</summary>
    [System.Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;
        public UIRect rect;
        public Camera targetCam;

        public AnchorPoint()
        {
        }

        public AnchorPoint(float relative)
        {
            this.relative = relative;
        }

        public void Set(float relative, float absolute)
        {
            this.relative = relative;
            this.absolute = Mathf.FloorToInt(absolute + 0.5f);
        }

        public void Set(Transform target, float relative, float absolute)
        {
            this.target = target;
            rect = target != null ? target.GetComponent<UIRect>() : null;
            Set(relative, absolute);
        }

        /// <summary>The anchored coordinate along one axis, in the space of <paramref name="relativeTo"/>.</summary>
        internal float Resolve(Transform relativeTo, bool horizontal)
        {
            if (rect == null && target != null) rect = target.GetComponent<UIRect>();
            if (rect != null)
            {
                var corners = rect.worldCorners;
                var a = relativeTo != null ? relativeTo.InverseTransformPoint(corners[0]) : corners[0];
                var b = relativeTo != null ? relativeTo.InverseTransformPoint(corners[2]) : corners[2];
                return horizontal ? Mathf.Lerp(a.x, b.x, relative) + absolute : Mathf.Lerp(a.y, b.y, relative) + absolute;
            }
            var p = relativeTo != null ? relativeTo.InverseTransformPoint(target.position) : target.position;
            return (horizontal ? p.x : p.y) + absolute;
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint(1f);
    [SerializeField] private AnchorUpdate mUpdateAnchors = AnchorUpdate.OnUpdate;

    /// <summary>The rectangles that follow their parent's anchor updates (OnUpdateParentAnchors).</summary>
    private static readonly HashSet<UIRect> s_Followers = new HashSet<UIRect>();

    public AnchorUpdate updateAnchors
    {
        get => mUpdateAnchors;
        set
        {
            mUpdateAnchors = value;
            if (value == AnchorUpdate.OnUpdateParentAnchors) s_Followers.Add(this);
            else s_Followers.Remove(this);
        }
    }

    /// <summary>Raised after this rectangle updated its anchors; rectangles anchored with OnUpdateParentAnchors follow.</summary>
    public VoidDelegate onUpdateParentAnchors;

    protected bool mStarted;
    protected bool mForceAnchorUpdate;

    public bool isAnchored => leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null;

    public Transform cachedTransform => transform;

    public UIRect parent
    {
        get
        {
            var p = transform.parent;
            return p != null ? p.GetComponentInParent<UIRect>() : null;
        }
    }

    public abstract float alpha { get; set; }

    /// <summary>Corners in local space: bottom-left, top-left, top-right, bottom-right.</summary>
    public abstract Vector3[] localCorners { get; }

    public virtual Vector3[] worldCorners
    {
        get
        {
            var local = localCorners;
            var result = new Vector3[4];
            for (var i = 0; i < 4; i++) result[i] = transform.TransformPoint(local[i]);
            return result;
        }
    }

    protected virtual void Awake()
    {
        if (mUpdateAnchors == AnchorUpdate.OnUpdateParentAnchors) s_Followers.Add(this);
    }

    protected virtual void OnDestroy() => s_Followers.Remove(this);

    protected virtual void OnEnable()
    {
        if (mStarted && updateAnchors == AnchorUpdate.OnEnable) UpdateAnchors();
    }

    protected virtual void Start()
    {
        mStarted = true;
        OnStart();
        if (updateAnchors != AnchorUpdate.OnUpdateParentAnchors) UpdateAnchors();
    }

    protected virtual void OnStart()
    {
    }

    public virtual void Update()
    {
        if (!mStarted) return;
        if (mForceAnchorUpdate || (updateAnchors == AnchorUpdate.OnUpdate && isAnchored))
        {
            mForceAnchorUpdate = false;
            UpdateAnchors();
        }
    }

    /// <summary>Places this rectangle by its anchors, then lets the rectangles anchored to it follow.</summary>
    public void UpdateAnchors()
    {
        if (isAnchored) OnAnchor();
        onUpdateParentAnchors?.Invoke();
        if (s_Followers.Count == 0) return;
        var followers = new List<UIRect>();
        foreach (var f in s_Followers)
        {
            if (f == null) continue;
            if (f != this && f.parent == this) followers.Add(f);
        }
        foreach (var f in followers) f.UpdateAnchors();
    }

    /// <summary>Applies the anchors of the sides that have a target.</summary>
    protected abstract void OnAnchor();

    public void ResetAnchors()
    {
        leftAnchor.rect = leftAnchor.target != null ? leftAnchor.target.GetComponent<UIRect>() : null;
        rightAnchor.rect = rightAnchor.target != null ? rightAnchor.target.GetComponent<UIRect>() : null;
        bottomAnchor.rect = bottomAnchor.target != null ? bottomAnchor.target.GetComponent<UIRect>() : null;
        topAnchor.rect = topAnchor.target != null ? topAnchor.target.GetComponent<UIRect>() : null;
    }

    public void ResetAndUpdateAnchors()
    {
        ResetAnchors();
        UpdateAnchors();
    }

    /// <summary>Anchors all four sides to the edges of <paramref name="t"/> with no offset.</summary>
    public void SetAnchor(Transform t)
    {
        leftAnchor.Set(t, 0f, 0);
        rightAnchor.Set(t, 1f, 0);
        bottomAnchor.Set(t, 0f, 0);
        topAnchor.Set(t, 1f, 0);
        ResetAndUpdateAnchors();
    }

    public void SetAnchor(GameObject go) => SetAnchor(go != null ? go.transform : null);

    /// <summary>Anchors the sides to the edges of <paramref name="go"/> with pixel offsets.</summary>
    public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
    {
        var t = go != null ? go.transform : null;
        leftAnchor.Set(t, 0f, left);
        rightAnchor.Set(t, 1f, right);
        bottomAnchor.Set(t, 0f, bottom);
        topAnchor.Set(t, 1f, top);
        ResetAndUpdateAnchors();
    }

    public void SetAnchor(GameObject go, float left, int leftOffset, float bottom, int bottomOffset, float right, int rightOffset, float top, int topOffset)
    {
        var t = go != null ? go.transform : null;
        leftAnchor.Set(t, left, leftOffset);
        rightAnchor.Set(t, right, rightOffset);
        bottomAnchor.Set(t, bottom, bottomOffset);
        topAnchor.Set(t, top, topOffset);
        ResetAndUpdateAnchors();
    }

    /// <summary>The anchored sides (left, right, bottom, top) in the parent's space; a side without a target keeps <paramref name="current"/>.</summary>
    protected Vector4 ResolveSides(Vector4 current)
    {
        var space = transform.parent;
        var left = leftAnchor.target != null ? leftAnchor.Resolve(space, true) : current.x;
        var right = rightAnchor.target != null ? rightAnchor.Resolve(space, true) : current.y;
        var bottom = bottomAnchor.target != null ? bottomAnchor.Resolve(space, false) : current.z;
        var top = topAnchor.target != null ? topAnchor.Resolve(space, false) : current.w;
        return new Vector4(left, right, bottom, top);
    }
}
