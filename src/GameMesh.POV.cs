using System;
using System.Collections.Generic;
using UnityEngine;

//
// Data structures used to smooth POV-Ray exports.
//

public struct PovLineKey
{
    /// <summary>
    /// Key that identifies an infinite line independent of which two points on it were given, so
    /// edges shared by neighbouring triangles map to the same key. Throws when the points are too
    /// close to define a direction.
    /// </summary>
    public PovLineKey(Vector3 point1, Vector3 point2,
        float epsilon, float invEpsilon)
    {
        // Direction is the direction of the line defined by point1
        // and point2.
        if (PovHelper.comparePoints(point1, point2, epsilon, invEpsilon) < 0)
            direction = point2 - point1;
        else
            direction = point1 - point2;
        // Orienting direction by point order first means (a,b) and (b,a) give the same direction,
        // not opposite ones.
        direction = Vector3.Normalize(direction);

        // Intercept is the point at which the line intersects one of
        // the coordinate planes.
        float ix = 0.0f;
        float iy = 0.0f;
        float iz = 0.0f;

        // Is direction not on the xy plane?
        if (Mathf.Abs(direction.z) > epsilon)
        {
            // Solves point1 + t*(point2 - point1) for z = 0; the divisor is nonzero because
            // direction.z exceeded epsilon. E.g. z from 2 to -2 gives t = 0.5, the midpoint.
            float interceptInverse = -point1.z / (point2.z - point1.z);
            ix = point1.x + (point2.x - point1.x) * interceptInverse;
            iy = point1.y + (point2.y - point1.y) * interceptInverse;
        }
        // Is direction not on the xz plane?
        else if (Mathf.Abs(direction.y) > epsilon)
        {
            // Only reached when the line lies flat in z, so it is intersected with y = 0 instead
            // and iy stays 0.
            float interceptInverse = -point1.y / (point2.y - point1.y);
            ix = point1.x + (point2.x - point1.x) * interceptInverse;
            iz = point1.z + (point2.z - point1.z) * interceptInverse;
        }
        else if (Mathf.Abs(direction.x) > epsilon)
        {
            // Line runs along x only, so it meets the x = 0 plane and ix stays 0.
            float interceptInverse = -point1.x / (point2.x - point1.x);
            iy = point1.y + (point2.y - point1.y) * interceptInverse;
            iz = point1.z + (point2.z - point1.z) * interceptInverse;
        }
        else
            throw new Exception("Line points cannot be equal.");

        intercept = new Vector3(ix, iy, iz);

        // Round direction and intercept.
        directionRounded = PovHelper.epRound(direction, epsilon, invEpsilon);
        // Keys compare and hash only on the rounded values, so lines differing by less than the
        // rounding step match.
        interceptRounded = PovHelper.epRound(intercept, epsilon, invEpsilon);

        this.epsilon = epsilon;
        this.invEpsilon = invEpsilon;
    }

    /// <summary>
    /// Delegates to operator ==, which compares only the rounded fields.
    /// </summary>
    public override bool Equals(System.Object other)
    {
        if (other is PovLineKey)
        {
            PovLineKey key = (PovLineKey)other;
            return this == key;
        }

        return false;
    }

    public override int GetHashCode()
    {
        // Summing the two vectors lets unequal keys collide, but equal keys always hash alike
        // since both use the same rounded fields.
        return (directionRounded + interceptRounded).GetHashCode();
    }

    /// <summary>
    /// Orders by rounded direction first, then rounded intercept, with exact comparisons because
    /// the values are already rounded.
    /// </summary>
    public static bool operator <(PovLineKey lineKey1, PovLineKey lineKey2)
    {
        int a = PovHelper.comparePoints(lineKey1.directionRounded,
            lineKey2.directionRounded, 0.0f, 0.0f);

        if (a != 0)
            return a < 0;

        a = PovHelper.comparePoints(lineKey1.interceptRounded,
            lineKey2.interceptRounded, 0.0f, 0.0f);

        return a < 0;
    }

    public static bool operator >(PovLineKey lineKey1, PovLineKey lineKey2)
    {
        return lineKey2 < lineKey1;
    }

    public static bool operator ==(PovLineKey lineKey1, PovLineKey lineKey2)
    {
        return PovHelper.vEq(lineKey1.directionRounded, lineKey2.directionRounded,
            0.0f, 0.0f) && PovHelper.vEq(lineKey1.interceptRounded,
            lineKey2.interceptRounded, 0.0f, 0.0f);
    }

    public static bool operator !=(PovLineKey lineKey1, PovLineKey lineKey2)
    {
        return !(lineKey1 == lineKey2);
    }

    // direction is the direction of the line formed by two points.
    public Vector3 direction;
    // intercept is the point at which the line intersects one of
    // the coordinate planes.
    public Vector3 intercept;

    // Rounded versions of direction and intercept.
    public Vector3 directionRounded;
    public Vector3 interceptRounded;

    // Epsilon and 1 / epsilon.
    private float epsilon;
    private float invEpsilon;
};

public class PovShape
{
    /// <summary>
    /// Transforms every point into the matrix space before the spacing check, so the check uses
    /// transformed distances.
    /// </summary>
    public PovShape(Vector3[] pts, Matrix4x4 matrix)
    {
        points = new List<Vector3>();

        for (int i = 0; i < pts.Length; ++i)
            points.Add(matrix.MultiplyPoint3x4(pts[i]));

        // Ensure that no two points are too close together.
        for (int i = 0; i < points.Count; ++i)
        {
            // Pairwise check is quadratic in the point count.
            for (int j = i + 1; j < points.Count; ++j)
            {
                if (Vector3.Distance(points[i], points[j]) < SMOOTH_EPSILON)
                    throw new Exception("Shape points too close together.");
            }
        }
    }

    /// <summary>
    /// These constructors neither transform nor check point spacing.
    /// </summary>
    public PovShape(Vector3 p1, Vector3 p2)
    {
        points = new List<Vector3>() { p1, p2 };
    }

    public PovShape(Vector3 p1, Vector3 p2, Vector3 p3)
    {
        points = new List<Vector3>() { p1, p2, p3 };
    }

    public PovShape(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
    {
        points = new List<Vector3>() { p1, p2, p3, p4 };
    }

    public List<Vector3> points;

    // Threshold controlling when normals start to blend together.
    public const float SMOOTH_THRESHOLD = 0.9063078f;
    public const float SMOOTH_EPSILON = 0.001f;
};

public class PovSmoothTriangle
{
    public int[] vertexIndices = new int[3];
    public int[] normalIndices = new int[3];

    public int colorCode;

    public int smoothPass;

    /// <summary>
    /// lineKeys[i] is the edge from vertex i to vertex (i + 1) % 3.
    /// </summary>
    public PovLineKey[] lineKeys = new PovLineKey[3];
    public Vector3[] edgeNormals = new Vector3[3];
    public bool[] hardEdges = new bool[3];

    // Maps vertex points to smoothed normals.
    public Dictionary<Vector3, Vector3> normals =
        new Dictionary<Vector3, Vector3>();

    /// <summary>
    /// The point must already be in normals, or the indexer throws. A normal facing against the
    /// stored one is stored negated.
    /// </summary>
    public void setNormal(Vector3 point, Vector3 normal)
    {
        if (PovHelper.shouldFlipNormal(normal, normals[point]))
            normals[point] = -normal;
        else
            normals[point] = normal;
    }

    /// <summary>
    /// Returns false and logs instead of throwing when any edge is degenerate.
    /// </summary>
    public bool initLineKeys(ref Dictionary<int, Vector3> indexToVert,
        float epsilon, float invEpsilon)
    {
        for (int i = 0; i < 3; ++i)
        {
            int fi = (i + 1) % 3;
            try
            {
                // Every vertexIndices entry must already be present in indexToVert.
                lineKeys[i] = new PovLineKey(indexToVert[vertexIndices[i]],
                    indexToVert[vertexIndices[fi]], epsilon, invEpsilon);
            }
            catch (Exception)
            {
                Debug.Log("Invalid triangle.");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Each point must already be in vertices. On false, the triangle has not been added to
    /// trianglePoints.
    /// </summary>
    public static bool initSmoothTriangle(
        ref PovSmoothTriangle triangle,
        // Maps unique vertex to a unique vertex index.
        ref Dictionary<Vector3, int> vertices,
        // Maps unique vertex to a list of triangles that the vertex is a member of.
        ref Dictionary<Vector3, List<PovSmoothTriangle>> trianglePoints,
        // Maps vertex index back to vertex.
        ref Dictionary<int, Vector3> indexToVert,
        Vector3 point1, Vector3 point2, Vector3 point3,
        float epsilon, float invEpsilon)
    {
        triangle.smoothPass = 0;

        triangle.vertexIndices[0] = vertices[point1];
        triangle.vertexIndices[1] = vertices[point2];
        triangle.vertexIndices[2] = vertices[point3];
        // Line keys are built before the normals and triangle lists change, so a degenerate
        // triangle leaves the shared maps untouched.
        if (!triangle.initLineKeys(ref indexToVert, epsilon, invEpsilon))
            return false;

        // Compute triangle normal. All three normals start with same value.
        Vector3 normal = Vector3.Cross(point3 - point1, point2 - point1).normalized;

        // Populate triangle normals.
        triangle.normals.Add(point1, normal);
        // Add throws on a duplicate key, so two equal corner points throw here rather than
        // returning false.
        triangle.normals.Add(point2, normal);
        triangle.normals.Add(point3, normal);

        // Populate triangle edge normals.
        triangle.edgeNormals[0] = normal;
        triangle.edgeNormals[1] = normal;
        triangle.edgeNormals[2] = normal;

        // No hard edges.
        triangle.hardEdges[0] = false;
        triangle.hardEdges[1] = false;
        triangle.hardEdges[2] = false;

        // Maintain point to triangle list.
        List<PovSmoothTriangle> sTriangles;
        Vector3[] arr = { point1, point2, point3 };

        // A point repeated across calls gathers every triangle that uses it, which is what
        // neighbour lookup for smoothing relies on.
        for (int i = 0; i < arr.Length; ++i)
        {
            if (trianglePoints.TryGetValue(arr[i], out sTriangles))
                sTriangles.Add(triangle);
            else
                trianglePoints.Add(arr[i], new List<PovSmoothTriangle>() { triangle });
        }

        return true;
    }
};
