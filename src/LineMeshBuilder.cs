using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Collects line segments as vertex pairs. UpdateMesh uploads them to one Lines submesh and then
/// empties the builder.
/// </summary>
public class LineMeshBuilder
{
    private const int k_MinArraySize = 500;
    private const float k_GrowthFactor = 1.75f;

    public int VertexCount
    {
        get
        {
            return _vertexCount;
        }
    }

    public int IndexCount
    {
        get
        {
            return _indexCount;
        }
    }

    private Mesh _mesh;

    public Mesh Mesh
    {
        get
        {
            return _mesh;
        }
    }
    private int[] _indices = new int[k_MinArraySize];

    private Vector3[] _verts = new Vector3[k_MinArraySize];

    public int _vertexCount;

    public int _indexCount;

    private int _currentEndIndex;

    private bool _addingLines;

    private static VertexAttributeDescriptor[] s_VertexLayout = new VertexAttributeDescriptor[]
    {
        new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3)
    };
    
    private static SubMeshDescriptor s_MeshDesc =
        new SubMeshDescriptor
        {
            topology = MeshTopology.Lines
        };

    public LineMeshBuilder()
    {
        _mesh = new Mesh();
        // 32-bit indices let a mesh exceed 65535 vertices.
        _mesh.indexFormat = IndexFormat.UInt32;
        _mesh.MarkDynamic();
        
    }

    /// <summary>
    /// Resets the builder's state
    /// </summary>
    private void ClearLines()
    {
        _currentEndIndex = 0;
        _indexCount = _vertexCount = 0;
    }

    /// <summary>
    /// Checks if we can accommodate the new count of vertexes and add size if necessary
    /// </summary>
    /// <param name="newItemCount">Number of expected new items</param>
    private void CheckIfGrowthNeeded(int newItemCount)
    {
        // Vertex and index arrays always share a length, and index count always equals vertex
        // count, so checking the indices covers both. Example: length 500 holding 498, adding 24,
        // gives max(875, 522) = 875.
        if (_indexCount + newItemCount > _indices.Length)
        {
            int newArrayLength = System.Math.Max((int) (_indices.Length * k_GrowthFactor), _indexCount + newItemCount);

            int[] oldIndices = _indices;
            Vector3[] oldVerts = _verts;

            _indices = new int[newArrayLength];
            _verts = new Vector3[newArrayLength];

            // Only the used part is copied; the rest is refilled later.
            System.Array.Copy(oldIndices, _indices, _indexCount);
            System.Array.Copy(oldVerts, _verts, _vertexCount);
        }
    }

    /// <summary>
    /// Update this instance of mesh by reloading sub mesh data
    /// </summary>
    public void UpdateMesh()
    {
        _mesh.Clear();

        // The index buffer is the identity: vertex i sits at index i, so consecutive pairs form
        // lines. It is rewritten over the full array length on every upload.
        for (int i = 0; i < _verts.Length; i++)
        {
            _indices[i] = i;
        }
        
        // Validation and automatic bounds are skipped; bounds are computed once with
        // RecalculateBounds after the submesh is set.
        MeshUpdateFlags flags = MeshUpdateFlags.DontNotifyMeshUsers
                                | MeshUpdateFlags.DontRecalculateBounds
                                | MeshUpdateFlags.DontValidateIndices;

        _mesh.SetVertexBufferParams(_vertexCount, s_VertexLayout);
        _mesh.SetVertexBufferData(_verts, 0, 0, _vertexCount, 0, flags);
        
        _mesh.SetIndexBufferParams(_indexCount, IndexFormat.UInt32);
        _mesh.SetIndexBufferData(_indices, 0, 0, _indexCount, flags);
        
        // The descriptor is static and shared by all builders, so its counts must be set right
        // before SetSubMesh.
        s_MeshDesc.indexCount = _indexCount;
        s_MeshDesc.vertexCount = _vertexCount;
         
        _mesh.subMeshCount = 1;
        _mesh.SetSubMesh(0, s_MeshDesc, flags);
        _mesh.RecalculateBounds();
        
        // After this, an upload with nothing added produces an empty mesh.
        ClearLines();
    }

    /// <summary>
    /// Calling this method indicates that we are intending to perform multiple AddLine operations to the same builder
    /// and that the CheckIfGrowthNeeded is being performed once for a multiple line operation
    /// </summary>
    /// <param name="newLines">Number of expected new lines</param>
    public void StartAddingLines(int newLines)
    {
        // Two vertexes per line
        CheckIfGrowthNeeded(newLines * 2);
        // While this mode is on, no per-call growth check runs. Lines added before StopAddingLines
        // must not exceed newLines, or the arrays overrun.
        _addingLines = true;
    }

    /// <summary>
    /// Stops the "multi add" mode for a line operations.
    /// </summary>
    public void StopAddingLines()
    {
        _addingLines = false;
    }

    /// <summary>
    /// Adds a single line
    /// </summary>
    public void AddLine(Vector3 v1, Vector3 v2)
    {
        if (!_addingLines)
        {
            // Check for growth if only single line is added
            // Two vertexes per line
            CheckIfGrowthNeeded(2);
        }

        _verts[_currentEndIndex] = v1;
        _verts[_currentEndIndex + 1] = v2;

        _currentEndIndex += 2;
        // One index per vertex; _currentEndIndex always equals _vertexCount.
        _indexCount = _vertexCount += 2;
    }

    /// <summary>
    /// Adds multiple lines to the builder
    /// </summary>
    /// <param name="lines">2D array of array of pairs of vectors</param>
    public void AddLines(Vector3[,] lines) {
        // Set local references
        int numberOfLines = lines.GetLength(0);

        if (!_addingLines) {
            // Check for growth if only a single line collection is added
            // Two vertices per line -> numberOfLines * 2 = totalCount;
            CheckIfGrowthNeeded(numberOfLines * 2);
        }

        int localIndex = _currentEndIndex;

        for (int i = 0; i < numberOfLines; i++) {
            // Only columns 0 and 1 are read, so the second dimension must be at least 2.
            _verts[localIndex] = lines[i, 0]; // from
            _verts[localIndex + 1] = lines[i, 1]; // to
            localIndex += 2;
        }

        _currentEndIndex = localIndex;
        _indexCount = _vertexCount += numberOfLines * 2;
    }

    /// <summary>
    /// Adds a box out of a 8 cornered vertices
    /// The order of points must be by convention to go bottom corners first, followed by top corners - in the same orientation
    /// </summary>
    /// <param name="vertices">Array of 8 vertices of a bounds box</param>
    public void AddBoxLinesFromVertices(Vector3[] vertices) {
        // Box has 12 sides
        // Each line has two corners, that is 24 corners total 
        if (!_addingLines) {
            CheckIfGrowthNeeded(24);
        }

        // Needs at least 8 vertices. Edges are the bottom ring 0-1-2-3-0, the top ring 4-5-6-7-4,
        // then verticals i to i+4, which is why top corners must follow bottom ones in the same
        // order.
        _verts[_currentEndIndex] = vertices[0];
        _verts[_currentEndIndex + 1] = vertices[1];
        _verts[_currentEndIndex + 2] = vertices[1];
        _verts[_currentEndIndex + 3] = vertices[2];
        _verts[_currentEndIndex + 4] = vertices[2];
        _verts[_currentEndIndex + 5] = vertices[3];
        _verts[_currentEndIndex + 6] = vertices[3];
        _verts[_currentEndIndex + 7] = vertices[0];

        _verts[_currentEndIndex + 8] = vertices[4];
        _verts[_currentEndIndex + 9] = vertices[5];
        _verts[_currentEndIndex + 10] = vertices[5];
        _verts[_currentEndIndex + 11] = vertices[6];
        _verts[_currentEndIndex + 12] = vertices[6];
        _verts[_currentEndIndex + 13] = vertices[7];
        _verts[_currentEndIndex + 14] = vertices[7];
        _verts[_currentEndIndex + 15] = vertices[4];

        _verts[_currentEndIndex + 16] = vertices[0];
        _verts[_currentEndIndex + 17] = vertices[4];
        _verts[_currentEndIndex + 18] = vertices[1];
        _verts[_currentEndIndex + 19] = vertices[5];
        _verts[_currentEndIndex + 20] = vertices[2];
        _verts[_currentEndIndex + 21] = vertices[6];
        _verts[_currentEndIndex + 22] = vertices[3];
        _verts[_currentEndIndex + 23] = vertices[7];

        _currentEndIndex += 24;
        _indexCount = _vertexCount += 24;
    }

    /// <summary>
    /// Gets a bounding box out of 8 vertices
    /// </summary>
    /// <param name="lines">12 pairs of 8 boundary box corners</param>
    /// <param name="vertices">8 points</param>
    public static void GetOutlinesForBoxVertices(out Vector3[,] lines, Vector3[] vertices) {
        // The same 12 edges as AddBoxLinesFromVertices, shaped for AddLines.
        lines = new Vector3[12, 2];

        // Bottom
        lines[0, 0] = vertices[0];
        lines[0, 1] = vertices[1];
        lines[1, 0] = vertices[1];
        lines[1, 1] = vertices[2];
        lines[2, 0] = vertices[2];
        lines[2, 1] = vertices[3];
        lines[3, 0] = vertices[3];
        lines[3, 1] = vertices[0];

        // Top
        lines[4, 0] = vertices[4];
        lines[4, 1] = vertices[5];
        lines[5, 0] = vertices[5];
        lines[5, 1] = vertices[6];
        lines[6, 0] = vertices[6];
        lines[6, 1] = vertices[7];
        lines[7, 0] = vertices[7];
        lines[7, 1] = vertices[4];

        // Sides
        lines[8, 0] = vertices[0];
        lines[8, 1] = vertices[4];
        lines[9, 0] = vertices[1];
        lines[9, 1] = vertices[5];
        lines[10, 0] = vertices[2];
        lines[10, 1] = vertices[6];
        lines[11, 0] = vertices[3];
        lines[11, 1] = vertices[7];
    }

}
