// Stand-in for the game engine (UnityEngine): RectTransform, a Transform with a rectangle laid out from its anchors.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge
        {
            Left,
            Right,
            Top,
            Bottom
        }

        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public delegate void ReapplyDrivenProperties(RectTransform driven);

        public static event ReapplyDrivenProperties reapplyDrivenProperties;

        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchoredPosition = Vector2.zero;
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform()
        {
        }

        /// <summary>
        /// Setting anchorMin, anchorMax, sizeDelta or pivot only stores the value and never moves
        /// localPosition in this stub, unlike Unity, which lays the rectangle out again; only the
        /// anchoredPosition setters update localPosition here.
        /// </summary>
        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

        public Vector2 anchoredPosition
        {
            get => m_AnchoredPosition;
            set
            {
                m_AnchoredPosition = value;
                var lp = localPosition;
                var offset = AnchorReference();
                localPosition = new Vector3(offset.x + value.x, offset.y + value.y, lp.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, localPosition.z);
            set
            {
                anchoredPosition = new Vector2(value.x, value.y);
                var lp = localPosition;
                localPosition = new Vector3(lp.x, lp.y, value.z);
            }
        }

        private Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        /// <summary>Where the anchors' reference point (pivot-weighted) lies in the parent's local space.</summary>
        private Vector2 AnchorReference()
        {
            var pr = ParentRect;
            var min = new Vector2(pr.x + pr.width * m_AnchorMin.x, pr.y + pr.height * m_AnchorMin.y);
            var max = new Vector2(pr.x + pr.width * m_AnchorMax.x, pr.y + pr.height * m_AnchorMax.y);
            return Vector2.Lerp(min, max, 0f) + Vector2.Scale(max - min, m_Pivot);
        }

        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                var size = new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x), pr.height * (m_AnchorMax.y - m_AnchorMin.y)) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                var offset = value - (anchoredPosition - Vector2.Scale(sizeDelta, pivot));
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                var offset = value - (anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot));
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            var r = rect;
            fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
            fourCornersArray[1] = new Vector3(r.x, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.y, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            if (fourCornersArray == null || fourCornersArray.Length < 4) return;
            var m = localToWorldMatrix;
            for (var i = 0; i < 4; i++) fourCornersArray[i] = m.MultiplyPoint(fourCornersArray[i]);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var i = (int)axis;
            var sd = sizeDelta;
            var pr = ParentRect;
            var parentSize = i == 0 ? pr.width : pr.height;
            sd[i] = size - parentSize * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = sd;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            var axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            var end = edge == Edge.Top || edge == Edge.Right;
            var anchorValue = end ? 1f : 0f;
            var amin = anchorMin;
            var amax = anchorMax;
            amin[axis] = anchorValue;
            amax[axis] = anchorValue;
            anchorMin = amin;
            anchorMax = amax;
            var sd = sizeDelta;
            sd[axis] = size;
            sizeDelta = sd;
            var ap = anchoredPosition;
            ap[axis] = end ? -inset - size * (1f - pivot[axis]) : inset + size * pivot[axis];
            anchoredPosition = ap;
        }

        /// <summary>
        /// In this stub this only raises reapplyDrivenProperties and recalculates nothing, unlike
        /// Unity, which forces the rect transform's internal data to be recomputed.
        /// </summary>
        public void ForceUpdateRectTransforms()
        {
            reapplyDrivenProperties?.Invoke(this);
        }
    }
}
