using UnityEngine;

namespace Studio.DataModel.Math
{
    /// <summary>
    /// A line segment in screen space from V0 to V1.
    /// </summary>
    public struct Edge2d
    {
        public Vector2 V0;
        public Vector2 V1;

        public Edge2d(Vector2 v0, Vector2 v1)
        {
            V0 = v0;
            V1 = v1;
        }

        /// <summary>
        /// True when the two segments cross or touch, including collinear overlapping segments.
        /// </summary>
        public static bool IsIntersecting(Edge2d a, Edge2d b)
        {
            float d1 = Cross(b.V1 - b.V0, a.V0 - b.V0);
            float d2 = Cross(b.V1 - b.V0, a.V1 - b.V0);
            float d3 = Cross(a.V1 - a.V0, b.V0 - a.V0);
            float d4 = Cross(a.V1 - a.V0, b.V1 - a.V0);

            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
                return true;

            return (d1 == 0 && IsOnSegment(b.V0, b.V1, a.V0))
                || (d2 == 0 && IsOnSegment(b.V0, b.V1, a.V1))
                || (d3 == 0 && IsOnSegment(a.V0, a.V1, b.V0))
                || (d4 == 0 && IsOnSegment(a.V0, a.V1, b.V1));
        }

        private static float Cross(Vector2 u, Vector2 v)
        {
            return u.x * v.y - u.y * v.x;
        }

        // p is known to be on the line through s0 and s1; checks it lies between them.
        private static bool IsOnSegment(Vector2 s0, Vector2 s1, Vector2 p)
        {
            return p.x >= Mathf.Min(s0.x, s1.x) && p.x <= Mathf.Max(s0.x, s1.x)
                && p.y >= Mathf.Min(s0.y, s1.y) && p.y <= Mathf.Max(s0.y, s1.y);
        }
    }
}
