/*
 * Holds the triangles, colored triangles and edge lines of one mesh node as native vertex and
 * index lists, with child nodes forming a tree. ApplyMatrixAndIsInverted walks the tree to bake
 * each node's transform and inversion into its vertices. Flatten then copies the tree into a root
 * object plus an optional sibling list, grouped by resolved color code and split by vertex count,
 * with duplicate vertices merged in each result. AssignToModel copies one result's lists into an
 * LDrawModel's arrays. Every node owns persistent native memory, so each node and each object
 * Flatten returns must be disposed.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Studio.Application.Jobs.MeshProcessing;
using Studio.DataModel.Mesh;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

[assembly: InternalsVisibleTo("LDrawTextureMeshTest")]
public class LDrawTextureMeshInfo : System.IDisposable
{
    public Matrix4x4 Matrix { get; set; } = Matrix4x4.identity;

    public bool HasUV { get; set; } = false;
    public bool IsInverted { get; set; } = false;

    public Matrix4x4 ParentCombinedMatrix { get; set; }

    /// <summary>
    /// Persistent native lists outlive frames and are not garbage collected; Dispose releases them,
    /// and SmoothAndMergeVertices swaps the three vertex lists for new ones.
    /// </summary>
    public NativeList<VertexData> VertexList = new NativeList<VertexData>(16384, Allocator.Persistent);
    public NativeList<VertexData> ColoredVertexList = new NativeList<VertexData>(16384, Allocator.Persistent);
    public NativeList<VertexData> EdgeVertexList = new NativeList<VertexData>(16384, Allocator.Persistent);

    public NativeList<int> TriangleIndexList = new NativeList<int>(16384, Allocator.Persistent);
    public NativeList<int> ColoredTriangleIndexList = new NativeList<int>(16384, Allocator.Persistent);
    public NativeList<int> EdgeIndexList = new NativeList<int>(16384, Allocator.Persistent);

    /// <summary>
    /// Dispose on this node also disposes every child in this list.
    /// </summary>
    public readonly List<LDrawTextureMeshInfo> ChildList = new List<LDrawTextureMeshInfo>();

    public int ColorCode { get; set; } = 16; // 16 inherits from parent

    private void SmoothAndMergeVertices()
    {
        // Runs synchronously on the calling thread through Run; the job reads the original
        // vertices, fills mergedVertices and rewrites the index array in place so its entries
        // point into the merged list.
        void CreateJob(NativeList<VertexData> originalVertices, NativeList<int> indices, NativeList<VertexData> mergedVertices, bool skipNormalCheck, bool skipUvCheck)
        {
            const float mergeDotThreshold = 0.895f;
            const float cellSize = 0.001f;
            new MergeVerticesJob
            {
                OriginalVertices = originalVertices.AsArray(), // Input
                Indices = indices.AsArray(), // Output
                MergedVertices = mergedVertices, // Output
                CellSize = cellSize,
                MergeDotThreshold = mergeDotThreshold,
                SkipNormalCheck = skipNormalCheck,
                SkipUVCheck = skipUvCheck,
            }.Run();
			
		}

        // --- Create merged vertex and color lists
        var mergedVertexList = new NativeList<VertexData>(VertexList.Length, Allocator.Persistent);
        var mergedColoredList = new NativeList<VertexData>(ColoredVertexList.Length, Allocator.Persistent);
        var mergedEdgeVertexList = new NativeList<VertexData>(EdgeVertexList.Length, Allocator.Persistent);

        // Face vertices get both checks, colored vertices skip the UV check, and edge vertices
        // skip both.
        CreateJob(VertexList, TriangleIndexList, mergedVertexList, false, false);
        CreateJob(ColoredVertexList, ColoredTriangleIndexList, mergedColoredList, false, true);
        CreateJob(EdgeVertexList, EdgeIndexList, mergedEdgeVertexList, true, true);

        // The old lists are disposed only after all three jobs have run, since each job reads from
        // them; the index lists are kept because the jobs rewrote them to match the merged lists.
        VertexList.Dispose();
        ColoredVertexList.Dispose();
        EdgeVertexList.Dispose();

        VertexList = mergedVertexList;
        ColoredVertexList = mergedColoredList;
        EdgeVertexList = mergedEdgeVertexList;
    }

    /// <summary>
    /// This changes the meshes' vertices and normals to world space.
    /// Inverted meshes will be updated accordingly and matrix will return to identity.
    /// </summary>
    public void ApplyMatrixAndIsInverted(Matrix4x4 parentMatrix, bool parentIsInverted)
    {
        // With the parent on the left, this node's matrix applies first and the parent's after it;
        // the inverse transpose keeps normals perpendicular to surfaces when the matrix scales
        // unevenly.
        var combinedMatrix = parentMatrix * Matrix;
        ParentCombinedMatrix = combinedMatrix;
        var normalMatrix = math.transpose(math.inverse(combinedMatrix));
        // A node inverted under an inverted parent ends up not inverted, since true != true gives
        // false.
        var newInverted = parentIsInverted != IsInverted; // XOR invert accumulation

        // Create jobs to transform all vertex positions and normals
        var vertsJob1 = new ApplyTransformToVerticesJob
        {
            Vertices = VertexList.AsArray(),
            Transform = combinedMatrix,
            NormalTransform = normalMatrix
        };
        var vertsJob2 = new ApplyTransformToVerticesJob
        {
            Vertices = ColoredVertexList.AsArray(),
            Transform = combinedMatrix,
            NormalTransform = normalMatrix
        };
        var vertsJob3 = new ApplyTransformToVerticesJob
        {
            Vertices = EdgeVertexList.AsArray(),
            Transform = combinedMatrix,
            NormalTransform = normalMatrix
        };

        // Schedule and complete jobs
        var handle1 = vertsJob1.Schedule(VertexList.Length, 64);
        var handle2 = vertsJob2.Schedule(ColoredVertexList.Length, 64);
        var handle3 = vertsJob3.Schedule(EdgeVertexList.Length, 64);

        // The three jobs write separate lists, so they run side by side, and all finish before the
        // winding flip below uses the same vertices.
        handle1.Complete();
        handle2.Complete();
        handle3.Complete();

        if (newInverted)
        {
            // 1. Invert triangle indices to flip winding
            var indexJob = new InvertTriangleDirectionsJob { Indices = TriangleIndexList.AsArray() };
            // Edge indices and edge vertices are neither flipped nor given new normals.
            var indexJob2 = new InvertTriangleDirectionsJob { Indices = ColoredTriangleIndexList.AsArray() };
            var indexHandle = indexJob.Schedule();
            var indexHandle2 = indexJob2.Schedule();
            indexHandle.Complete();
            indexHandle2.Complete();

            // 2. Recalculate normals
            var recalcNormalsJob = new RecalculateTriangleNormalsJob { Vertices = VertexList.AsArray(), Indices = TriangleIndexList.AsArray() };
            // Runs after the flip so the recomputed normals follow the new triangle order.
            var recalcNormalsJob2 = new RecalculateTriangleNormalsJob { Vertices = ColoredVertexList.AsArray(), Indices = ColoredTriangleIndexList.AsArray() };
            var recalcNormalsHandle = recalcNormalsJob.Schedule();
            var recalcNormalsHandle2 = recalcNormalsJob2.Schedule();
            recalcNormalsHandle.Complete();
            recalcNormalsHandle2.Complete();
        }

        // Recursively apply to children
        foreach (var child in ChildList)
        {
            // Children receive the full combined matrix and accumulated inversion before this
            // node's own values are reset below.
            child.ApplyMatrixAndIsInverted(combinedMatrix, newInverted);
        }

        // After the reset, a later call would transform these already baked vertices by the parent
        // matrix alone.
        Matrix = Matrix4x4.identity;
        IsInverted = false;
    }

    /// <summary>
    /// Appends other's six lists to this one's, shifting each copied index by the number of
    /// vertices the matching list held before; with 100 colored vertices present, other's colored
    /// index 5 becomes 105. ColorCode, Matrix, inversion, HasUV and children are not copied.
    /// </summary>
    public void CopyFromWithoutChildren(LDrawTextureMeshInfo other)
    {
        int faceVertexListOffset = EdgeVertexList.Length;
        EdgeVertexList.AddRange(other.EdgeVertexList.AsArray());
        foreach (var edgeIndex in other.EdgeIndexList)
        {
            EdgeIndexList.Add(edgeIndex + faceVertexListOffset);
        }

        int vertexListOffset = ColoredVertexList.Length;       
        ColoredVertexList.AddRange(other.ColoredVertexList.AsArray());
        foreach (var index in other.ColoredTriangleIndexList)
        {
            ColoredTriangleIndexList.Add(index + vertexListOffset);
        }

        vertexListOffset = VertexList.Length;       
        VertexList.AddRange(other.VertexList.AsArray());

        foreach (var index in other.TriangleIndexList)
        {
            TriangleIndexList.Add(index + vertexListOffset);
        }
    }

    /// <summary>
    /// Depth-first: each child comes right before its own descendants. Code 16 resolves to the
    /// parent's resolved code, so root 4 with child 16 and grandchild 16 gives 4 and 4, while an
    /// all-16 chain stays 16.
    /// </summary>
    private void CollectDescendants(List<(LDrawTextureMeshInfo info, int resolvedColorCode)> descendantList, int parentColorCode)
    {
        foreach (var child in ChildList)
        {
            int effectiveColor = child.ColorCode;
            if (effectiveColor == 16) effectiveColor = parentColorCode;

            descendantList.Add((child, effectiveColor));
            child.CollectDescendants(descendantList, effectiveColor);
        }
    }

    /// <summary>
    /// Copies the tree and leaves this node and its children unchanged. Only vertex and index data
    /// are read, so transforms must already be applied by ApplyMatrixAndIsInverted. siblingList
    /// stays null when nothing is split off or recolored.
    /// </summary>
    public LDrawTextureMeshInfo Flatten(out List<LDrawTextureMeshInfo> siblingList)
    {
        siblingList = null;

        // Create a new root clone without children
        var flatRoot = new LDrawTextureMeshInfo();
        flatRoot.ColorCode = ColorCode;

        flatRoot.CopyFromWithoutChildren(this);

        if (ChildList?.Count > 0)
        {
            // Collect all descendants (recursively)
            var descendants = new List<(LDrawTextureMeshInfo info, int resolvedColorCode)>();
            CollectDescendants(descendants, ColorCode);

            foreach (var (descInfo, color) in descendants)
            {
                // Only descendants whose resolved code is 16 merge into the root, which happens
                // when the root and every node above the descendant are 16; a descendant resolving
                // to any other code, including the root's own code, becomes a separate sibling.
                if (color == 16)
                {
                    // Same color as parent → merge into flatRoot
                    {
                        int estimatedTotalVertices =
                        flatRoot.VertexList.Length + descInfo.VertexList.Length;
                        int estimatedTotalColoredVertices =
                        flatRoot.ColoredVertexList.Length + descInfo.ColoredVertexList.Length;
                        int estimatedTotalEdgeVertices =
                        flatRoot.EdgeVertexList.Length + descInfo.EdgeVertexList.Length;

                        // The check runs before each merge: with 50,000 root vertices and 15,000
                        // incoming, 65,000 exceeds 60,000, so the full root is merged, moved into
                        // siblingList and replaced by an empty one with the root's color code. A
                        // single descendant larger than the limit still goes whole into the fresh
                        // root.
                        if (estimatedTotalVertices > 60000 || estimatedTotalColoredVertices > 60000 || estimatedTotalEdgeVertices > 60000)
                        {
                            siblingList ??= new List<LDrawTextureMeshInfo>();

                            siblingList.Add(flatRoot);
                            flatRoot.SmoothAndMergeVertices();

                            flatRoot = new LDrawTextureMeshInfo();
                            flatRoot.ColorCode = ColorCode;
                        }

                        flatRoot.CopyFromWithoutChildren(descInfo);
                    }
                }
                else
                {
                    siblingList ??= new List<LDrawTextureMeshInfo>();

                    // Different color → add as sibling
                    var siblingClone = new LDrawTextureMeshInfo();
                    siblingClone.ColorCode = color; // Assign resolved color
                    siblingClone.CopyFromWithoutChildren(descInfo);
                    // Split-off roots are merged when moved, siblings at creation and the last
                    // root at the end, so every object handed back has gone through
                    // SmoothAndMergeVertices exactly once.
                    siblingClone.SmoothAndMergeVertices();
                    siblingList.Add(siblingClone);
                }
            }
        }

        flatRoot.SmoothAndMergeVertices();

        return flatRoot;
    }

    /// <summary>
    /// Replaces the model's arrays with new ones sized to the current lists and fills them, so the
    /// model reflects whatever merge or transform state the lists are in.
    /// </summary>
    public unsafe void AssignToModel(LDrawModel model)
    {
        model.EdgeVertices = new Vector3[EdgeVertexList.Length];
        model.EdgeIndices = new int[EdgeIndexList.Length];
        model.FaceVertices = new Vector3[VertexList.Length];
        model.FaceIndices = new int[TriangleIndexList.Length];
        model.FaceNormals = new Vector3[VertexList.Length];
        model.FaceUVs = new Vector2[VertexList.Length];
        model.ColoredFaceVertices = new Vector3[ColoredVertexList.Length];
        model.ColoredFaceIndices = new int[ColoredTriangleIndexList.Length];
        model.ColoredFaceNormals = new Vector3[ColoredVertexList.Length];
        model.ColoredFaceColorIds = new int[ColoredVertexList.Length];

        int stride;

        // fixed pins the managed array while native memory is copied into it. MemCpyStride steps
        // through the source one VertexData at a time, starting at the field offset, and writes
        // 12-byte float3 values packed one Vector3 apart, pulling a single field out of the
        // interleaved vertices.
        fixed (Vector3* edgeVerticesPtr = model.EdgeVertices)
        {
            stride = VertexData.OffsetOfPosition;
            UnsafeUtility.MemCpyStride(
                edgeVerticesPtr,
                UnsafeUtility.SizeOf<Vector3>(),
                (byte*)EdgeVertexList.GetUnsafePtr() + stride,
                UnsafeUtility.SizeOf<VertexData>(),
                sizeof(float3),
                EdgeVertexList.Length
            );
        }

        fixed (int* edgeIndicesPtr = model.EdgeIndices)
        {
            // Index lists are plain ints on both sides, so a flat copy of Length times four bytes
            // is enough.
            UnsafeUtility.MemCpy(edgeIndicesPtr, EdgeIndexList.GetUnsafePtr(), sizeof(int) * EdgeIndexList.Length);
        }

        fixed (Vector3* faceVerticesPtr = model.FaceVertices)
        fixed (Vector2* faceUVsPtr = model.FaceUVs)
        fixed (Vector3* faceNormalsPtr = model.FaceNormals)
        {
            // Copy with stride
            stride = VertexData.OffsetOfPosition;
            UnsafeUtility.MemCpyStride(
                faceVerticesPtr,
                UnsafeUtility.SizeOf<Vector3>(),
                (byte*)VertexList.GetUnsafePtr() + stride,
                UnsafeUtility.SizeOf<VertexData>(),
                sizeof(float3),
                VertexList.Length
            );

            stride = VertexData.OffsetOfNormal;
            UnsafeUtility.MemCpyStride(
                faceNormalsPtr,
                UnsafeUtility.SizeOf<Vector3>(),
                (byte*)VertexList.GetUnsafePtr() + stride,
                UnsafeUtility.SizeOf<VertexData>(),
                sizeof(float3),
                VertexList.Length
            );

            // UVs are copied for face vertices only; the colored arrays take a color code in their
            // place, and edges take positions alone.
            stride = VertexData.OffsetOfUV;
            UnsafeUtility.MemCpyStride(
                faceUVsPtr,
                UnsafeUtility.SizeOf<Vector2>(),
                (byte*)VertexList.GetUnsafePtr() + stride,
                UnsafeUtility.SizeOf<VertexData>(),
                sizeof(float2),
                VertexList.Length
            );
        }

        fixed (int* faceIndicesPtr = model.FaceIndices)
        {
            UnsafeUtility.MemCpy(faceIndicesPtr, TriangleIndexList.GetUnsafePtr(), sizeof(int) * TriangleIndexList.Length);
        }

        fixed (Vector3* coloredFaceVerticesPtr = model.ColoredFaceVertices)
        fixed (Vector3* coloredFaceNormalsPtr = model.ColoredFaceNormals)
        fixed (int* coloredFaceColorIdsPtr = model.ColoredFaceColorIds)
        {          
            // Copy with stride
            stride = VertexData.OffsetOfPosition;
            UnsafeUtility.MemCpyStride(
                coloredFaceVerticesPtr,
                UnsafeUtility.SizeOf<Vector3>(),
                (byte*)ColoredVertexList.GetUnsafePtr() + stride,
                UnsafeUtility.SizeOf<VertexData>(),
                sizeof(float3),
                ColoredVertexList.Length
            );

            stride = VertexData.OffsetOfNormal;
            UnsafeUtility.MemCpyStride(
                coloredFaceNormalsPtr,
                UnsafeUtility.SizeOf<Vector3>(),
                (byte*)ColoredVertexList.GetUnsafePtr() + stride,
                UnsafeUtility.SizeOf<VertexData>(),
                sizeof(float3),
                ColoredVertexList.Length
            );

            // Color codes are copied as raw ints from each colored vertex at OffsetOfColorCode.
            stride = VertexData.OffsetOfColorCode;
            UnsafeUtility.MemCpyStride(
                coloredFaceColorIdsPtr,
                UnsafeUtility.SizeOf<int>(),
                (byte*)ColoredVertexList.GetUnsafePtr() + stride,
                UnsafeUtility.SizeOf<VertexData>(),
                sizeof(int),
                ColoredVertexList.Length
            );
        }

        fixed (int* coloredFaceIndicesPtr = model.ColoredFaceIndices)
        {
            UnsafeUtility.MemCpy(coloredFaceIndicesPtr, ColoredTriangleIndexList.GetUnsafePtr(), sizeof(int) * ColoredTriangleIndexList.Length);
        }
    }

    /// <summary>
    /// Releases this node's lists and then every child's, recursively; objects made by Flatten have
    /// no children, so each one must be disposed separately.
    /// </summary>
    public void Dispose()
    {
        ColoredTriangleIndexList.Dispose();
        EdgeIndexList.Dispose();
        TriangleIndexList.Dispose();
        VertexList.Dispose();
        ColoredVertexList.Dispose();
        EdgeVertexList.Dispose();
        foreach (var child in ChildList) child.Dispose();
    }
}
