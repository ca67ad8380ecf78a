/*
 * Splits a simple polygon into triangles by ear clipping and returns index triples into the
 * constructor's points. Triangulate orders the vertices counterclockwise using the signed area
 * from Area. It then repeatedly asks Snip whether three consecutive remaining vertices form an
 * ear, and InsideTriangle rejects any ear that contains another vertex.
 */
using UnityEngine;
using System.Collections.Generic;

public class Triangulator
{
    private List<Vector2> m_points = new List<Vector2>();

    public Triangulator(Vector2[] points)
    {
        m_points = new List<Vector2>(points);
    }

    public int[] Triangulate()
    {
        List<int> indices = new List<int>();

        int n = m_points.Count;
        // Fewer than three points give an empty array.
        if (n < 3)
            return indices.ToArray();

        int[] V = new int[n];

        // A positive shoelace area means counterclockwise order in a y-up frame, so the indices
        // are kept in order; otherwise V lists them reversed.
        if (Area() > 0)
        {
            for (int v = 0; v < n; v++)
                V[v] = v;
        }
        else
        {
            for (int v = 0; v < n; v++)
                V[v] = (n - 1) - v;
        }

        int nv = n;
        // If 2 * nv attempts in a row find no ear, the loop stops and returns the triangles found
        // so far.
        int count = 2 * nv;

        int u, w;
        for (u = nv - 1; nv > 2;)
        {
            if ((count--) <= 0)
                return indices.ToArray();

            int v = u;
            if (nv <= v)
                v = 0;
            u = v + 1;
            if (nv <= u)
                u = 0;
            w = u + 1;
            if (nv <= w)
                w = 0;

            if (Snip(v, u, w, nv, V))
            {
                int a, b, c, s, t;

                a = V[v];
                b = V[u];
                c = V[w];

                indices.Add(a);
                indices.Add(b);
                indices.Add(c);

                // Removes the ear's middle vertex by shifting later entries down. For the square
                // (0,0),(1,0),(1,1),(0,1), the first ear is 3,0,1 and V becomes 1,2,3. The next
                // ear is 1,2,3, and the reversed result is 3,2,1,1,0,3.
                for (s = u, t = u + 1; t < nv; s++, t++)
                    V[s] = V[t];

                nv--;

                count = 2 * nv;
            }
        }

        // Reversing the whole list also reverses each triangle's winding, so counterclockwise
        // input yields clockwise triangles.
        indices.Reverse();
        return indices.ToArray();
    }

    private float Area()
    {
        int n = m_points.Count;

        float sum = 0.0f;

        for (int p = n - 1, q = 0; q < n; p = q++)
        {
            Vector2 pval = m_points[p];
            Vector2 qval = m_points[q];
            sum += pval.x * qval.y - qval.x * pval.y;
        }

        return sum * 0.5f;
    }

    private bool Snip(int u, int v, int w, int n, int[] V)
    {
        int p;

        Vector2 A = m_points[V[u]];
        Vector2 B = m_points[V[v]];
        Vector2 C = m_points[V[w]];

        // A cross product below Mathf.Epsilon means a reflex or collinear corner, which cannot be
        // an ear.
        if (Mathf.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x))))
            return false;

        for (p = 0; p < n; p++)
        {
            if ((p == u) || (p == v) || (p == w))
                continue;

            Vector2 P = m_points[V[p]];

            if (InsideTriangle(A, B, C, P))
                return false;
        }

        return true;
    }

    private bool InsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
    {
        float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
        float cCROSSap, bCROSScp, aCROSSbp;

        ax = C.x - B.x; ay = C.y - B.y;
        bx = A.x - C.x; by = A.y - C.y;
        cx = B.x - A.x; cy = B.y - A.y;
        apx = P.x - A.x; apy = P.y - A.y;
        bpx = P.x - B.x; bpy = P.y - B.y;
        cpx = P.x - C.x; cpy = P.y - C.y;

        aCROSSbp = ax * bpy - ay * bpx;
        cCROSSap = cx * apy - cy * apx;
        bCROSScp = bx * cpy - by * cpx;

        // Points on an edge count as inside because every test uses >= 0.
        return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
    }
}
