// Stand-in for the game engine (UnityEngine): shared geometry helpers of the rendering and physics
// stand-ins (bounds under a matrix, ray tests against boxes, spheres and triangles).
using System;

namespace UnityEngine
{
    internal static class MediaGeometry
    {
        // Axis-aligned box around a box transformed by a matrix.
        public static Bounds TransformBounds(Matrix4x4 m, Bounds b)
        {
            var c = m.MultiplyPoint3x4(b.center);
            var e = b.extents;
            var ex = Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z;
            var ey = Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z;
            var ez = Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z;
            return new Bounds(c, new Vector3(ex * 2f, ey * 2f, ez * 2f));
        }

        // Slab test of a ray against an axis-aligned box; gives the entry distance and the face normal.
        public static bool RayBox(Vector3 origin, Vector3 dir, Vector3 min, Vector3 max, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = new Vector3(0f, 0f, 0f);
            double tMin = double.NegativeInfinity;
            double tMax = double.PositiveInfinity;
            var axisIn = -1;
            var signIn = 0f;
            for (var axis = 0; axis < 3; axis++)
            {
                double o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
                double d = axis == 0 ? dir.x : axis == 1 ? dir.y : dir.z;
                double lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
                double hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                if (Math.Abs(d) < 1e-12)
                {
                    if (o < lo || o > hi)
                    {
                        return false;
                    }
                    continue;
                }
                var t1 = (lo - o) / d;
                var t2 = (hi - o) / d;
                var s = -1f;
                if (t1 > t2)
                {
                    var tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    s = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axisIn = axis;
                    signIn = s;
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            if (tMax < 0)
            {
                return false;
            }
            // A ray starting inside the box does not hit it (as the engine's raycasts).
            if (tMin < 0)
            {
                return false;
            }
            distance = (float)tMin;
            if (axisIn >= 0)
            {
                normal = new Vector3(axisIn == 0 ? signIn : 0f, axisIn == 1 ? signIn : 0f, axisIn == 2 ? signIn : 0f);
            }
            return true;
        }

        public static bool RaySphere(Vector3 origin, Vector3 dir, Vector3 center, float radius, out float distance)
        {
            distance = 0f;
            double ox = origin.x - center.x, oy = origin.y - center.y, oz = origin.z - center.z;
            double a = dir.x * dir.x + dir.y * dir.y + dir.z * dir.z;
            double b = 2 * (ox * dir.x + oy * dir.y + oz * dir.z);
            double c = ox * ox + oy * oy + oz * oz - radius * (double)radius;
            if (c < 0)
            {
                return false;
            }
            var disc = b * b - 4 * a * c;
            if (disc < 0 || a == 0)
            {
                return false;
            }
            var t = (-b - Math.Sqrt(disc)) / (2 * a);
            if (t < 0)
            {
                return false;
            }
            distance = (float)t;
            return true;
        }

        // Möller–Trumbore ray/triangle test (both faces).
        public static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t, out float u, out float v)
        {
            t = u = v = 0f;
            double e1x = b.x - a.x, e1y = b.y - a.y, e1z = b.z - a.z;
            double e2x = c.x - a.x, e2y = c.y - a.y, e2z = c.z - a.z;
            double px = d.y * e2z - d.z * e2y, py = d.z * e2x - d.x * e2z, pz = d.x * e2y - d.y * e2x;
            var det = e1x * px + e1y * py + e1z * pz;
            if (Math.Abs(det) < 1e-12)
            {
                return false;
            }
            var inv = 1.0 / det;
            double sx = o.x - a.x, sy = o.y - a.y, sz = o.z - a.z;
            var uu = (sx * px + sy * py + sz * pz) * inv;
            if (uu < 0 || uu > 1)
            {
                return false;
            }
            double qx = sy * e1z - sz * e1y, qy = sz * e1x - sx * e1z, qz = sx * e1y - sy * e1x;
            var vv = (d.x * qx + d.y * qy + d.z * qz) * inv;
            if (vv < 0 || uu + vv > 1)
            {
                return false;
            }
            var tt = (e2x * qx + e2y * qy + e2z * qz) * inv;
            if (tt < 0)
            {
                return false;
            }
            t = (float)tt;
            u = (float)uu;
            v = (float)vv;
            return true;
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static Vector3 Normalize(Vector3 v)
        {
            var len = (float)Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
            return len > 1e-12f ? new Vector3(v.x / len, v.y / len, v.z / len) : new Vector3(0f, 0f, 0f);
        }

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a;
            var len2 = ab.x * ab.x + ab.y * ab.y + ab.z * ab.z;
            if (len2 < 1e-12f)
            {
                return a;
            }
            var t = ((p.x - a.x) * ab.x + (p.y - a.y) * ab.y + (p.z - a.z) * ab.z) / len2;
            t = Math.Max(0f, Math.Min(1f, t));
            return a + ab * t;
        }

        // Ray (unit direction) against a capsule made of segment pa-pb and radius ra.
        public static bool RayCapsule(Vector3 ro, Vector3 rd, Vector3 pa, Vector3 pb, float ra, out float distance)
        {
            distance = 0f;
            var best = double.PositiveInfinity;
            var ba = pb - pa;
            var oa = ro - pa;
            double baba = Dot(ba, ba), bard = Dot(ba, rd), baoa = Dot(ba, oa), rdoa = Dot(rd, oa), oaoa = Dot(oa, oa);
            var a = baba - bard * bard;
            if (a > 1e-12)
            {
                var b = baba * rdoa - baoa * bard;
                var c = baba * oaoa - baoa * baoa - ra * (double)ra * baba;
                var h = b * b - a * c;
                if (h >= 0)
                {
                    var t = (-b - Math.Sqrt(h)) / a;
                    var y = baoa + t * bard;
                    if (y > 0 && y < baba && t >= 0)
                    {
                        best = t;
                    }
                }
            }
            if (RaySphere(ro, rd, pa, ra, out var t0) && t0 < best)
            {
                best = t0;
            }
            if (RaySphere(ro, rd, pb, ra, out var t1) && t1 < best)
            {
                best = t1;
            }
            if (double.IsPositiveInfinity(best))
            {
                return false;
            }
            distance = (float)best;
            return true;
        }

        private static double Dot(Vector3 a, Vector3 b)
        {
            return a.x * (double)b.x + a.y * (double)b.y + a.z * (double)b.z;
        }

        public static Vector3 ClosestInBox(Vector3 p, Bounds box)
        {
            var min = box.min;
            var max = box.max;
            return new Vector3(Math.Max(min.x, Math.Min(max.x, p.x)), Math.Max(min.y, Math.Min(max.y, p.y)), Math.Max(min.z, Math.Min(max.z, p.z)));
        }

        public static float PointBoxDistance(Vector3 p, Bounds box)
        {
            var c = ClosestInBox(p, box);
            var d = p - c;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        // The distance from a point of the segment to the box is convex along the segment, so a
        // ternary search finds the nearest point.
        public static float SegmentBoxDistance(Vector3 a, Vector3 b, Bounds box, out Vector3 nearest)
        {
            var ab = b - a;
            float lo = 0f, hi = 1f;
            for (var i = 0; i < 60; i++)
            {
                var m1 = lo + (hi - lo) / 3f;
                var m2 = hi - (hi - lo) / 3f;
                if (PointBoxDistance(a + ab * m1, box) <= PointBoxDistance(a + ab * m2, box))
                {
                    hi = m2;
                }
                else
                {
                    lo = m1;
                }
            }
            nearest = a + ab * ((lo + hi) * 0.5f);
            return PointBoxDistance(nearest, box);
        }

        public static bool CapsuleBoxPenetration(Vector3 p0, Vector3 p1, float radius, Bounds box, out Vector3 direction, out float distance)
        {
            direction = new Vector3(0f, 0f, 0f);
            distance = 0f;
            var d = SegmentBoxDistance(p0, p1, box, out var q);
            if (d > radius)
            {
                return false;
            }
            if (d > 1e-6f)
            {
                var c = ClosestInBox(q, box);
                direction = Normalize(q - c);
                distance = radius - d;
                return distance > 0f;
            }
            // The segment point is inside the box: push out through the nearest face.
            var min = box.min;
            var max = box.max;
            var faces = new[] { q.x - min.x, max.x - q.x, q.y - min.y, max.y - q.y, q.z - min.z, max.z - q.z };
            var k = 0;
            for (var i = 1; i < 6; i++)
            {
                if (faces[i] < faces[k])
                {
                    k = i;
                }
            }
            var sign = k % 2 == 0 ? -1f : 1f;
            direction = new Vector3(k / 2 == 0 ? sign : 0f, k / 2 == 1 ? sign : 0f, k / 2 == 2 ? sign : 0f);
            distance = faces[k] + radius;
            return true;
        }

        public static bool BoxBoxPenetration(Bounds a, Bounds b, out Vector3 direction, out float distance)
        {
            direction = new Vector3(0f, 0f, 0f);
            distance = 0f;
            var amin = a.min;
            var amax = a.max;
            var bmin = b.min;
            var bmax = b.max;
            var best = float.PositiveInfinity;
            for (var axis = 0; axis < 3; axis++)
            {
                var aLo = axis == 0 ? amin.x : axis == 1 ? amin.y : amin.z;
                var aHi = axis == 0 ? amax.x : axis == 1 ? amax.y : amax.z;
                var bLo = axis == 0 ? bmin.x : axis == 1 ? bmin.y : bmin.z;
                var bHi = axis == 0 ? bmax.x : axis == 1 ? bmax.y : bmax.z;
                var pushPos = bHi - aLo;
                var pushNeg = aHi - bLo;
                if (pushPos <= 0f || pushNeg <= 0f)
                {
                    return false;
                }
                var push = Math.Min(pushPos, pushNeg);
                if (push < best)
                {
                    best = push;
                    var s = pushPos < pushNeg ? 1f : -1f;
                    direction = new Vector3(axis == 0 ? s : 0f, axis == 1 ? s : 0f, axis == 2 ? s : 0f);
                }
            }
            distance = best;
            return true;
        }
    }
}
