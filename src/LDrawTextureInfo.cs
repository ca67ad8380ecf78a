/*
 * Projects a texture image onto LDraw mesh data and packs it into a shared texture atlas. The
 * caller first gets the padded size from CalculateTotalTextureSize, which decodes stored image
 * bytes on first use. It may then call Resize, and next ApplyToAtlas, which copies the pixels into
 * the atlas and records the texture's UV rectangle there. AssignUVToMeshInfo must run after
 * ApplyToAtlas, because both of its paths map into that rectangle. In one path it rescales UVs the
 * mesh already has. In the other it projects UVs onto triangles found inside a box set by the
 * mesh's parent matrix and this texture's matrix.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using Studio.Common;
using Studio.DataModel.Mesh;
using UnityEngine;

public partial class LDrawTextureInfo
{
    /// <summary>
    /// Prefixes of the text lines that carry texture commands; ParsePath strips PE_TEX_PATH
    /// together with the one separator character after it.
    /// </summary>
    public const string PE_TEX_INFO = "0 PE_TEX_INFO";
    public const string PE_TEX_PATH = "0 PE_TEX_PATH";
    public const string PE_TEX_NEXT_INFO_SHEAR = "0 PE_TEX_NEXT_SHEAR";

    /// <summary>
    /// Only triangles whose normal, in the box's local frame, points along -Y by more than
    /// k_Epsilon are projected onto; the others are treated as facing away.
    /// </summary>
    static readonly Vector3 s_TextureNormal = -Vector3.up;
    const float k_Epsilon = 0.001f;
    /// <summary>
    /// Each side gets a border of 5% of the texture size, and at least one pixel; a 200x100 texture
    /// gets 10 pixels left and right and 5 above and below.
    /// </summary>
    const float k_PaddingRate = 0.05f;

    public bool IsForUVMapped { get; set; }

    public Texture2D Texture { get; set; }

    Matrix4x4 _matrix;
    byte[] _textureImgData;

    /// <summary>
    /// Bounds of the mapped region in local x and z; GetUV divides by _pointDiff, so a zero
    /// component yields infinite or NaN UVs.
    /// </summary>
    Vector2 _pointMin = new Vector2();
    Vector2 _pointMax = new Vector2();
    Vector2 _pointDiff = new Vector2();

    /// <summary>
    /// UV rectangle of this texture inside the atlas; these stay zero until ApplyToAtlas runs, and
    /// until then every mapped UV collapses to (0,0).
    /// </summary>
    Vector2 _atlasMinUV = new Vector2();
    Vector2 _atlasMaxUV = new Vector2();
    Vector2 _atlasDiffUV = new Vector2();

    int PaddingX => Texture == null ? 1 : Mathf.Max(1, Mathf.RoundToInt(Texture.width * k_PaddingRate));
    int PaddingY => Texture == null ? 1 : Mathf.Max(1, Mathf.RoundToInt(Texture.height * k_PaddingRate));

    public static LDrawTextureInfo Create(string line)
    {
        LDrawTextureInfo textureInfo = new();
        textureInfo.InitWithLine(line);
        return textureInfo;
    }

    /// <summary>
    /// Returns the integers of a path line, e.g. "0 PE_TEX_PATH 0 2" gives [0, 2]; a line without
    /// the prefix is parsed whole, and null comes back for null, empty or non-integer input.
    /// </summary>
    public static int[] ParsePath(string line)
    {
        if (string.IsNullOrEmpty(line))
            return null;

        var span = line.AsSpan();
        if (span.StartsWith(PE_TEX_PATH))
        {
            var traverseSpan = span;
            // The +1 skips the single separator after the prefix; Trim then removes any further
            // whitespace.
            var index = PE_TEX_PATH.Length + 1;
            span = traverseSpan.Slice(index, traverseSpan.Length - index);
        }
        span = span.Trim();

        try
        {
            Span<Range> ranges = stackalloc Range[64];
            var count = StringUtility.Split(span, ' ', StringSplitOptions.RemoveEmptyEntries, ranges);
            var indices = new int[count];
            for (int i = 0; i < count; i++)
            {
                var traverseSpan = span;
                var range = ranges[i];
                var index = range.Start.GetOffset(traverseSpan.Length);
                int length = range.End.GetOffset(traverseSpan.Length) - index;
                indices[i] = int.Parse(traverseSpan.Slice(index, length), System.Globalization.NumberStyles.Integer, null);
            }
            return indices;
        }
        catch
        {
            Debug.Log("PE_TEX_PATH parse error");
            return null;
        }
    }

    /// <summary>
    /// Maps local x to u and local z to v linearly, with no clamping: with _pointMin (-10,-10) and
    /// _pointDiff (20,20), x = 0 gives ratio 0.5, so u = _atlasMinUV.x + 0.5 * _atlasDiffUV.x, and
    /// points outside the bounds land outside the texture's rectangle.
    /// </summary>
    Vector2 GetUV(Vector3 point)
    {
        Vector2 uv = Vector2.zero;
        Vector2 ratio = Vector3.zero;
        ratio.x = (point.x - _pointMin.x) / _pointDiff.x;
        ratio.y = (point.z - _pointMin.y) / _pointDiff.y;
        uv.x = _atlasMinUV.x + ratio.x * _atlasDiffUV.x;
        uv.y = _atlasMinUV.y + ratio.y * _atlasDiffUV.y;
        return uv;
    }

    public void AssignUVToMeshInfo(LDrawTextureMeshInfo meshInfo, HashSet<LDrawTextureMeshInfo> textureAssignedUVMappedMeshInfoSet)
    {
        // For UV-mapped textures this returns identity and zero extents, which only the projection
        // path uses.
        CalculateInverseMatrixAndBoxExtents(meshInfo, out Matrix4x4 inverseMatrix, out Vector3 boxExtents);

        if (IsForUVMapped)
        {
            AssignNewUVToUVMappedMeshInfo(meshInfo, textureAssignedUVMappedMeshInfoSet);
            return;
        }

        AssignUVToTriangles(meshInfo.VertexList, meshInfo.TriangleIndexList, inverseMatrix, boxExtents);
    }

    /// <summary>
    /// Rescales existing 0..1 UVs into the atlas rectangle, e.g. (0.5,0.5) with min (0.1,0.2) and
    /// diff (0.2,0.2) becomes (0.2,0.3); it then recurses into every child, whether or not the
    /// parent has UVs.
    /// </summary>
    void AssignNewUVToUVMappedMeshInfo(LDrawTextureMeshInfo meshInfo, HashSet<LDrawTextureMeshInfo> textureAssignedUVMappedMeshInfoSet)
    {
        if (meshInfo.HasUV)
        {
            for (int i = 0; i < meshInfo.VertexList.Length; i++)
            {
                var vertex = meshInfo.VertexList[i];
                // A negative component marks a vertex that is left untouched.
                if (vertex.UV.x < 0 || vertex.UV.y < 0)
                    continue;

                vertex.UV = Vector2.Scale(vertex.UV, _atlasDiffUV) + _atlasMinUV;
                meshInfo.VertexList[i] = vertex;
            }

            // Records each mesh whose UVs were remapped, so the caller can tell which meshes now
            // point into this atlas.
            textureAssignedUVMappedMeshInfoSet.Add(meshInfo);
        }

        foreach (var childMeshInfo in meshInfo.ChildList)
        {
            AssignNewUVToUVMappedMeshInfo(childMeshInfo, textureAssignedUVMappedMeshInfoSet);
        }
    }

    /// <summary>
    /// A triangle is named by the offset of its first index in triangleIndexList, always a multiple
    /// of 3. UVs are computed from position alone, so a vertex shared with a triangle outside the
    /// set is overwritten with the same projected value.
    /// </summary>
    void AssignUVToTriangles(NativeList<VertexData> vertexList, NativeList<int> triangleIndexList,
        Matrix4x4 inverseMatrix, Vector3 boxExtents)
    {
        var trianglesInBox = new HashSet<int>();
        CollectTrianglesInBoxExtents(vertexList, triangleIndexList, inverseMatrix, boxExtents, trianglesInBox);

        CollectConnectedTriangles(vertexList, triangleIndexList, trianglesInBox);

        // Apply UV to all collected triangles
        foreach (var tri in trianglesInBox)
        {
            for (int i = 0; i < 3; i++)
            {
                var vertexIndex = triangleIndexList[tri + i];
                var vertex = vertexList[vertexIndex];
                Vector3 localPos = inverseMatrix.MultiplyPoint3x4((Vector3)vertex.Position.xyz);
                Vector2 newUV = GetUV(localPos);
                vertex.UV = newUV;
                vertexList[vertexIndex] = vertex;
            }
        }
    }

    /// <summary>
    /// Seeds the set with triangles that have no positive u yet, face the projection direction and
    /// overlap the box.
    /// </summary>
    void CollectTrianglesInBoxExtents(NativeList<VertexData> vertices, NativeList<int> triangleIndices, 
        Matrix4x4 inverseMatrix, Vector3 boxExtents, HashSet<int> trianglesInBox)
    {
        for (int i = 0; i < triangleIndices.Length; i += 3)
        {
            var p0Index = triangleIndices[i];
            var p1Index = triangleIndices[i + 1];
            var p2Index = triangleIndices[i + 2];

            var p0 = vertices[p0Index];
            var p1 = vertices[p1Index];
            var p2 = vertices[p2Index];

            // A positive u on any vertex means the triangle already has a texture mapping, so it
            // is left out of the seeds.
            if (p0.UV.x > 0 || p1.UV.x > 0 || p2.UV.x > 0)
                continue;

            var localP0 = inverseMatrix.MultiplyPoint3x4(p0.Position.xyz);
            var localP1 = inverseMatrix.MultiplyPoint3x4(p1.Position.xyz);
            var localP2 = inverseMatrix.MultiplyPoint3x4(p2.Position.xyz);

            var normal = Studio.Common.Math.GetNormal(localP0, localP1, localP2);
            if (Vector3.Dot(normal, s_TextureNormal) < k_Epsilon)
                continue;

            if (IsIntersecting(localP0, localP1, localP2, boxExtents))
                trianglesInBox.Add(i);
        }
    }

    /// <summary>
    /// Builds a vertex-to-triangle adjacency map, then flood-fills from the seeds, adding every
    /// triangle that reaches them through shared vertex indices. Triangles added this way skip the
    /// facing, UV and box checks.
    /// </summary>
    void CollectConnectedTriangles(NativeList<VertexData> vertices, NativeList<int> triangleIndices, HashSet<int> trianglesInBox)
    {
        using var vertexToTrianglesMap = new NativeHashMap<int, UnsafeList<int>>(vertices.Length, Allocator.Temp);
        for (int i = 0; i < triangleIndices.Length; i += 3)
        {
            var index0 = triangleIndices[i];
            var index1 = triangleIndices[i + 1];
            var index2 = triangleIndices[i + 2];
            AddNodeOfTriangle(index0, i, vertexToTrianglesMap);
            AddNodeOfTriangle(index1, i, vertexToTrianglesMap);
            AddNodeOfTriangle(index2, i, vertexToTrianglesMap);
        }

        // Collect all triangles connected to the initially selected ones
        var visited = new NativeHashSet<int>(triangleIndices.Length / 3, Allocator.Temp);
        using var queue = new NativeQueue<int>(Allocator.Temp);
        try
        {
            foreach (var tri in trianglesInBox)
            {
                queue.Enqueue(tri);
            }

            while (queue.TryDequeue(out int currentTri))
            {
                // Skip if this triangle has been visited
                if (!visited.Add(currentTri))
                    continue;

                // Check all 3 vertices of current triangle
                for (int i = 0; i < 3; i++)
                {
                    int vertexIndex = triangleIndices[currentTri + i];

                    // Find all triangles sharing this vertex
                    if (vertexToTrianglesMap.TryGetValue(vertexIndex, out var trianglesNode) &&
                        trianglesNode.IsCreated)
                    {
                        foreach (var connectedTri in trianglesNode)
                        {
                            if (!visited.Contains(connectedTri))
                            {
                                queue.Enqueue(connectedTri);
                                trianglesInBox.Add(connectedTri);
                            }
                        }
                    }
                }
            }
        }
        finally
        {
            visited.Dispose();
        }
    }

    /// <summary>
    /// Splits the combined matrix into translation, rotation and scale. The box half-size is half
    /// the scale, with each negative axis made positive and its sign kept in signScale. The inverse
    /// then removes position, rotation and mirroring but keeps world units: scale (20,-4,10) gives
    /// extents (10, MaxValue, 5) and signScale (1,-1,1).
    /// </summary>
    void CalculateInverseMatrixAndBoxExtents(LDrawTextureMeshInfo meshInfo, out Matrix4x4 inverseMatrix, out Vector3 boxExtents)
    {
        inverseMatrix = Matrix4x4.identity;
        boxExtents = Vector3.zero;

        if (IsForUVMapped)
            return;

        Vector3 position = default;
        Quaternion rotation = default;
        Vector3 scale = default;
        Matrix4x4Utility.GetTRS(meshInfo.ParentCombinedMatrix * _matrix, out position, out rotation, out scale);
        boxExtents = 0.5f * scale;

        var signScale = Vector3.one;
        if (scale.x < 0)
        {
            signScale.x = -1f;
            boxExtents.x = -boxExtents.x;
        }
        if (scale.y < 0)
        {
            signScale.y = -1f;
            boxExtents.y = -boxExtents.y;
        }
        if (scale.z < 0)
        {
            signScale.z = -1f;
            boxExtents.z = -boxExtents.z;
        }

        // An unbounded Y extent turns the box into a column along its local Y axis, so projection
        // depth is unlimited.
        boxExtents.y = float.MaxValue;

        var matrix = Matrix4x4.TRS(position, rotation, signScale);
        inverseMatrix = matrix.inverse;
    }

    /// <summary>
    /// Reports the padded size, e.g. 200x100 becomes 220x110, or 0x0 when there is neither a
    /// texture nor image bytes.
    /// </summary>
    public void CalculateTotalTextureSize(out int width, out int height)
    {
        if (Texture == null)
        {
            if (_textureImgData == null)
            {
                width = 0;
                height = 0;
                return;
            }

            // The 2x2 size is a placeholder; LoadImage replaces it with the decoded image's
            // dimensions.
            Texture = new Texture2D(2, 2);
            Texture.LoadImage(_textureImgData);
            Texture.wrapMode = TextureWrapMode.Repeat;
            Texture.Apply(true);
        }

        width = Texture.width + 2 * PaddingX;
        height = Texture.height + 2 * PaddingY;
    }

    /// <summary>
    /// Scales through the GPU: Blit draws into a render texture, and ReadPixels copies the active
    /// render target back to the CPU, so RenderTexture.active must be set before the read. Point
    /// filtering keeps texel colors unblended. Padding is later recomputed from the new size.
    /// </summary>
    public void Resize(int width, int height)
    {
        if (Texture == null)
            return;

        Texture.filterMode = FilterMode.Point;

        var renderTexture = new RenderTexture(width, height, 24);
        renderTexture.antiAliasing = 1;
        renderTexture.filterMode = FilterMode.Point;
        renderTexture.anisoLevel = 1;
        renderTexture.wrapMode = TextureWrapMode.Repeat;

        RenderTexture.active = renderTexture;
        Graphics.Blit(Texture, renderTexture);

        var resizedTexture = new Texture2D(width, height, Texture.format, true);
        resizedTexture.filterMode = FilterMode.Point;
        resizedTexture.anisoLevel = 1;
        resizedTexture.wrapMode = TextureWrapMode.Repeat;
        resizedTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        resizedTexture.Apply();

        RenderTexture.active = null;
        renderTexture.Release();

        Texture = resizedTexture;
    }

    /// <summary>
    /// Expects totalWidth*totalHeight row-major colors with room for the padded block at startX,
    /// startY.
    /// </summary>
    public void ApplyToAtlas(Color[] atlasColors, int startX, int startY, int totalWidth, int totalHeight)
    {
        if (Texture == null)
            return;

        CopyTexture(atlasColors, totalWidth, startX, startY);

        // The rectangle is inset half a texel to the centres of the edge texels: startX 0, padding
        // 10, width 200 and atlas width 512 give u from 10.5/512 to 209.5/512.
        _atlasMinUV = new Vector2((startX + PaddingX + 0.5f) / totalWidth, (startY + PaddingY + 0.5f) / totalHeight);
        _atlasMaxUV = new Vector2((startX + PaddingX + Texture.width - 0.5f) / totalWidth, (startY + PaddingY + Texture.height - 0.5f) / totalHeight);
        _atlasDiffUV = _atlasMaxUV - _atlasMinUV;
    }

    /// <summary>
    /// GetPixels returns rows from bottom to top, matching the row-major atlas layout used here.
    /// </summary>
    void CopyTexture(Color[] atlasColors, int atlasWidth, int startX, int startY)
    {
        var colors = Texture.GetPixels();
        int textureWidth = Texture.width, textureHeight = Texture.height;
        var paddingX = PaddingX;
        var paddingY = PaddingY;

        // texture info
        int srcIndex = 0;
        int dstIndex = (startY + paddingY) * atlasWidth + startX + paddingX;
        for (int y = 0; y < textureHeight; y++)
        {
            int rowStart = dstIndex;
            for (int x = 0; x < textureWidth; x++)
            {
                atlasColors[rowStart++] = colors[srcIndex++];
            }
            dstIndex += atlasWidth;
        }

        // Side borders repeat each row's first and last texel; this must run before the vertical
        // pass, which copies whole padded rows and so fills the corners too.
        int yOffset = startY + paddingY;

        // fill horizontal padding
        for (int y = 0; y < textureHeight; y++)
        {
            int rowStart = (yOffset + y) * atlasWidth;
            var leftColor = colors[y * textureWidth];
            var rightColor = colors[y * textureWidth + textureWidth - 1];

            for (int x = 0; x < paddingX; x++)
            {
                atlasColors[rowStart + startX + x] = leftColor;                              // left border
                atlasColors[rowStart + startX + paddingX + textureWidth + x] = rightColor;   // right border
            }
        }

        // fill vertical padding
        int extendedWidth = textureWidth + 2 * paddingX;
        for (int y = 0; y < paddingY; y++)
        {
            // Rows below the texture repeat its first row and rows above repeat its last row, each
            // over the full padded width.
            int topTarget = (startY + y) * atlasWidth + startX;
            int bottomTarget = (startY + paddingY + textureHeight + y) * atlasWidth + startX;

            int topSource = startY + paddingY;
            int bottomSource = startY + paddingY + textureHeight - 1;

            for (int x = 0; x < extendedWidth; x++)
            {
                atlasColors[topTarget + x] = atlasColors[topSource * atlasWidth + startX + x];
                atlasColors[bottomTarget + x] = atlasColors[bottomSource * atlasWidth + startX + x];
            }
        }
    }

    /// <summary>
    /// UnsafeList is a struct, so the copy changed by Add has to be written back into the map, or
    /// new lists and grown buffers would be lost.
    /// </summary>
    static void AddNodeOfTriangle(int vertex, int triStart, NativeHashMap<int, UnsafeList<int>> vertexToTrianglesMap)
    {
        if (!vertexToTrianglesMap.TryGetValue(vertex, out var trianglesNode))
            trianglesNode = new UnsafeList<int>(initialCapacity: 4, Allocator.Temp);

        trianglesNode.Add(triStart);
        vertexToTrianglesMap[vertex] = trianglesNode;
    }

    /// <summary>
    /// Separating-axis test of a triangle against a box centred at the origin with the given
    /// half-extents. It tries nine cross products of box axes and triangle edges, then the three
    /// box axes, then the triangle's plane. It reports overlap only when no axis separates them.
    /// </summary>
    bool IsIntersecting(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 boxExtents)
    {
        Vector3[] edges = {
            v1 - v0,
            v2 - v1,
            v0 - v2
        };

        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                Vector3 axis;
                float radius;
                if (i == 0)
                {
                    axis = new Vector3(
                        0,
                        -edges[j].z,
                        edges[j].y);
                    // Each radius is the box's half-width projected onto the axis; with
                    // boxExtents.y at MaxValue any axis with a Y part gets a huge radius, so in
                    // practice only x and z can separate.
                    radius = boxExtents.y * Mathf.Abs(edges[j].z) + boxExtents.z * Mathf.Abs(edges[j].y);
                }
                else if (i == 1)
                {
                    axis = new Vector3(
                        edges[j].z,
                        0,
                        -edges[j].x);
                    radius = boxExtents.x * Mathf.Abs(edges[j].z) + boxExtents.z * Mathf.Abs(edges[j].x);
                }
                else
                {
                    axis = new Vector3(
                        -edges[j].y,
                        edges[j].x,
                        0);
                    radius = boxExtents.x * Mathf.Abs(edges[j].y) + boxExtents.y * Mathf.Abs(edges[j].x);
                }

                float p0 = Vector3.Dot(v0, axis);
                float p1 = Vector3.Dot(v1, axis);
                float p2 = Vector3.Dot(v2, axis);

                float min = Mathf.Min(p0, p1, p2);
                float max = Mathf.Max(p0, p1, p2);
                // This exceeds radius exactly when the whole projected interval lies outside
                // [-radius, radius] on one side.
                float left = Mathf.Max(-max, min);
                if (left > radius)
                    return false;
            }
        }

        for (int i = 0; i < 3; i++)
        {
            float min = Mathf.Min(v0[i], v1[i], v2[i]);
            float max = Mathf.Max(v0[i], v1[i], v2[i]);
            if (max < -boxExtents[i] || min > boxExtents[i])
                return false;
        }

        // Compares the offset of v0 along the face normal with the box's projected radius on that
        // normal.
        Vector3 faceNormal = Vector3.Cross(edges[0], edges[1]);
        float dot = Vector3.Dot(faceNormal, v0);
        float radius2 = 
            boxExtents.x * Mathf.Abs(faceNormal.x) +
            boxExtents.y * Mathf.Abs(faceNormal.y) +
            boxExtents.z * Mathf.Abs(faceNormal.z);

        if (dot > radius2)
            return false;

        return true;
    }
}
