// Stand-in for Poly2Mesh (global class Poly2Mesh): triangulates a simple polygon lying in a plane in 3D.
// The polygon is projected onto its own plane (Newell normal) and cut into triangles by ear clipping.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Poly2Mesh
{
    // Returns triangles as indices into points (three per triangle), wound the same way round as the
    // polygon itself. Fewer than three points give no triangles.
    public static int[] Triangulate(Vector3[] points)
    {
        if (points == null || points.Length < 3)
        {
            return new int[0];
        }

        // Newell's method gives the plane normal of a possibly non-convex polygon.
        var normal = Vector3.zero;
        for (var i = 0; i < points.Length; i++)
        {
            var a = points[i];
            var b = points[(i + 1) % points.Length];
            normal.x += (a.y - b.y) * (a.z + b.z);
            normal.y += (a.z - b.z) * (a.x + b.x);
            normal.z += (a.x - b.x) * (a.y + b.y);
        }
        if (normal.sqrMagnitude == 0f)
        {
            return new int[0];
        }
        normal = normal.normalized;

        // A 2D basis in the plane; seen along the normal the polygon then runs counter-clockwise.
        var u = Vector3.Cross(Math.Abs(normal.x) < 0.9f ? Vector3.right : Vector3.up, normal).normalized;
        var v = Vector3.Cross(normal, u);
        var flat = new Vector2[points.Length];
        for (var i = 0; i < points.Length; i++)
        {
            flat[i] = new Vector2(Vector3.Dot(points[i], u), Vector3.Dot(points[i], v));
        }

        var remaining = new List<int>(points.Length);
        for (var i = 0; i < points.Length; i++)
        {
            remaining.Add(i);
        }
        var result = new List<int>((points.Length - 2) * 3);
        var guard = 0;
        var current = 0;
        while (remaining.Count > 3)
        {
            var n = remaining.Count;
            var prev = remaining[(current + n - 1) % n];
            var here = remaining[current % n];
            var next = remaining[(current + 1) % n];
            if (IsEar(flat, remaining, prev, here, next))
            {
                result.Add(prev);
                result.Add(here);
                result.Add(next);
                remaining.RemoveAt(current % n);
                guard = 0;
                continue;
            }
            current = (current + 1) % n;
            if (++guard > n)
            {
                // No ear left (collinear or self-touching points): drop a vertex without area, or
                // clip the current one so the loop ends.
                var dropped = false;
                for (var k = 0; k < n; k++)
                {
                    var p = remaining[(k + n - 1) % n];
                    var h = remaining[k];
                    var q = remaining[(k + 1) % n];
                    if (Math.Abs(Cross(flat[p], flat[h], flat[q])) <= 1e-12f)
                    {
                        remaining.RemoveAt(k);
                        dropped = true;
                        break;
                    }
                }
                if (!dropped)
                {
                    result.Add(prev);
                    result.Add(here);
                    result.Add(next);
                    remaining.RemoveAt(current == 0 ? n - 1 : current - 1);
                }
                guard = 0;
                current = 0;
            }
        }
        if (Math.Abs(Cross(flat[remaining[0]], flat[remaining[1]], flat[remaining[2]])) > 0f)
        {
            result.Add(remaining[0]);
            result.Add(remaining[1]);
            result.Add(remaining[2]);
        }
        return result.ToArray();
    }

    private static float Cross(Vector2 a, Vector2 b, Vector2 c)
    {
        return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
    }

    // A convex corner (counter-clockwise turn) with no other remaining point inside its triangle.
    private static bool IsEar(Vector2[] flat, List<int> remaining, int prev, int here, int next)
    {
        var a = flat[prev];
        var b = flat[here];
        var c = flat[next];
        if (Cross(a, b, c) <= 0f)
        {
            return false;
        }
        foreach (var index in remaining)
        {
            if (index == prev || index == here || index == next)
            {
                continue;
            }
            var p = flat[index];
            if (Cross(a, b, p) >= 0f && Cross(b, c, p) >= 0f && Cross(c, a, p) >= 0f)
            {
                return false;
            }
        }
        return true;
    }
}
