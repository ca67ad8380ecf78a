// Stand-in for the game engine (UnityEngine): meshes keep their vertex data and submesh indices in
// memory, and compute bounds and normals from them; nothing is uploaded to a GPU.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5,
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }

        public int subMeshIndex { get; set; }

        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        private sealed class SubMesh
        {
            public int[] Indices = new int[0];
            public MeshTopology Topology = MeshTopology.Triangles;
            public int BaseVertex;
        }

        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector4[] _tangents = new Vector4[0];
        private Color[] _colors = new Color[0];
        private Vector2[][] _uvs = new Vector2[8][];
        private List<SubMesh> _subMeshes = new List<SubMesh> { new SubMesh() };
        private int[] _indexBuffer = new int[0];
        private VertexAttributeDescriptor[] _layout = { new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3) };
        private Bounds _bounds;

        public Mesh()
        {
            for (var i = 0; i < _uvs.Length; i++)
            {
                _uvs[i] = new Vector2[0];
            }
        }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        /// <summary>
        /// isReadable is always true in this stub, even after UploadMeshData(true). In Unity it
        /// becomes false once the CPU-side copy of the mesh data has been released.
        /// </summary>
        public bool isReadable => true;

        public int vertexCount => _vertices.Length;

        public Bounds bounds
        {
            get { return _bounds; }
            set { _bounds = value; }
        }

        public int subMeshCount
        {
            get { return _subMeshes.Count; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException("subMeshCount can't be negative");
                }
                while (_subMeshes.Count > value)
                {
                    _subMeshes.RemoveAt(_subMeshes.Count - 1);
                }
                while (_subMeshes.Count < value)
                {
                    _subMeshes.Add(new SubMesh());
                }
            }
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set
            {
                _vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get { return Attribute(_normals); }
            set { _normals = Assign(value); }
        }

        public Vector4[] tangents
        {
            get { return Attribute(_tangents); }
            set { _tangents = Assign(value); }
        }

        public Color[] colors
        {
            get { return Attribute(_colors); }
            set { _colors = Assign(value); }
        }

        public Color32[] colors32
        {
            get
            {
                var c = Attribute(_colors);
                var result = new Color32[c.Length];
                for (var i = 0; i < c.Length; i++)
                {
                    result[i] = Texture.ToColor32(c[i]);
                }
                return result;
            }
            set
            {
                if (value == null)
                {
                    _colors = new Color[0];
                    return;
                }
                var c = new Color[value.Length];
                for (var i = 0; i < value.Length; i++)
                {
                    c[i] = Texture.ToColor(value[i]);
                }
                _colors = c;
            }
        }

        public Vector2[] uv { get { return Attribute(_uvs[0]); } set { _uvs[0] = Assign(value); } }

        public Vector2[] uv2 { get { return Attribute(_uvs[1]); } set { _uvs[1] = Assign(value); } }

        public Vector2[] uv3 { get { return Attribute(_uvs[2]); } set { _uvs[2] = Assign(value); } }

        public Vector2[] uv4 { get { return Attribute(_uvs[3]); } set { _uvs[3] = Assign(value); } }

        // All triangle indices of every triangle submesh, offset by their base vertex.
        public int[] triangles
        {
            get
            {
                var result = new List<int>();
                for (var i = 0; i < _subMeshes.Count; i++)
                {
                    if (_subMeshes[i].Topology == MeshTopology.Triangles)
                    {
                        result.AddRange(GetIndices(i));
                    }
                }
                return result.ToArray();
            }
            set
            {
                subMeshCount = 1;
                SetTriangles(value, 0);
            }
        }

        // An attribute whose length does not match the vertex count is treated as absent.
        private T[] Attribute<T>(T[] data)
        {
            return data.Length == _vertices.Length ? (T[])data.Clone() : new T[0];
        }

        private T[] Assign<T>(T[] value)
        {
            if (value == null || value.Length == 0)
            {
                return new T[0];
            }
            if (value.Length != _vertices.Length)
            {
                Debug.LogError("Mesh.SetVertices/attribute: the supplied array needs to be the same size as the Mesh.vertices array.");
                return new T[0];
            }
            return (T[])value.Clone();
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>
        /// keepVertexLayout is ignored here, and the layout set by SetVertexBufferParams is always
        /// kept. Unity resets the vertex layout to its default when the argument is false.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _tangents = new Vector4[0];
            _colors = new Color[0];
            for (var i = 0; i < _uvs.Length; i++)
            {
                _uvs[i] = new Vector2[0];
            }
            foreach (var s in _subMeshes)
            {
                s.Indices = new int[0];
                s.BaseVertex = 0;
            }
            _indexBuffer = new int[0];
            _bounds = default;
        }

        public void MarkDynamic()
        {
        }

        /// <summary>
        /// This method does nothing in the stub, so markNoLongerReadable is ignored. In Unity the
        /// data is uploaded to the GPU, and when the argument is true the CPU-side copy is freed
        /// and the mesh stops being readable.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable)
        {
        }

        /// <summary>
        /// This method is empty in the stub, so the vertex and index order stays as it was. Unity
        /// reorders that data for better GPU cache use.
        /// </summary>
        public void Optimize()
        {
        }

        public void RecalculateBounds()
        {
            RecalculateBounds(MeshUpdateFlags.Default);
        }

        public void RecalculateBounds(MeshUpdateFlags flags)
        {
            _bounds = BoundsOf(_vertices, 0, _vertices.Length);
        }

        internal static Bounds BoundsOf(IList<Vector3> points, int start, int count)
        {
            if (count <= 0)
            {
                return default;
            }
            float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
            for (var i = start; i < start + count; i++)
            {
                var v = points[i];
                minX = Math.Min(minX, v.x);
                minY = Math.Min(minY, v.y);
                minZ = Math.Min(minZ, v.z);
                maxX = Math.Max(maxX, v.x);
                maxY = Math.Max(maxY, v.y);
                maxZ = Math.Max(maxZ, v.z);
            }
            return new Bounds(
                new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, (minZ + maxZ) * 0.5f),
                new Vector3(maxX - minX, maxY - minY, maxZ - minZ));
        }

        // Each vertex gets the normalized sum of the (area weighted) normals of the triangles using it.
        public void RecalculateNormals()
        {
            RecalculateNormals(MeshUpdateFlags.Default);
        }

        public void RecalculateNormals(MeshUpdateFlags flags)
        {
            var sum = new double[_vertices.Length * 3];
            for (var s = 0; s < _subMeshes.Count; s++)
            {
                if (_subMeshes[s].Topology != MeshTopology.Triangles)
                {
                    continue;
                }
                var idx = GetIndices(s);
                for (var t = 0; t + 2 < idx.Length; t += 3)
                {
                    var a = _vertices[idx[t]];
                    var b = _vertices[idx[t + 1]];
                    var c = _vertices[idx[t + 2]];
                    double e1x = b.x - a.x, e1y = b.y - a.y, e1z = b.z - a.z;
                    double e2x = c.x - a.x, e2y = c.y - a.y, e2z = c.z - a.z;
                    var nx = e1y * e2z - e1z * e2y;
                    var ny = e1z * e2x - e1x * e2z;
                    var nz = e1x * e2y - e1y * e2x;
                    for (var k = 0; k < 3; k++)
                    {
                        var v = idx[t + k] * 3;
                        sum[v] += nx;
                        sum[v + 1] += ny;
                        sum[v + 2] += nz;
                    }
                }
            }
            var normals = new Vector3[_vertices.Length];
            for (var i = 0; i < normals.Length; i++)
            {
                double x = sum[i * 3], y = sum[i * 3 + 1], z = sum[i * 3 + 2];
                var len = Math.Sqrt(x * x + y * y + z * z);
                normals[i] = len > 1e-12 ? new Vector3((float)(x / len), (float)(y / len), (float)(z / len)) : new Vector3(0f, 0f, 0f);
            }
            _normals = normals;
        }

        /// <summary>
        /// This method is empty in the stub, so tangents stay whatever was last assigned. Unity
        /// computes them from the mesh's normals and UVs.
        /// </summary>
        public void RecalculateTangents()
        {
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            vertices = inVertices == null ? null : inVertices.ToArray();
        }

        public void SetVertices(Vector3[] inVertices)
        {
            vertices = inVertices;
        }

        public void SetVertices(List<Vector3> inVertices, int start, int length)
        {
            vertices = inVertices.GetRange(start, length).ToArray();
        }

        public void SetVertices(Vector3[] inVertices, int start, int length)
        {
            var v = new Vector3[length];
            Array.Copy(inVertices, start, v, 0, length);
            vertices = v;
        }

        public void GetVertices(List<Vector3> vertices)
        {
            vertices.Clear();
            vertices.AddRange(_vertices);
        }

        public void SetNormals(List<Vector3> inNormals)
        {
            normals = inNormals == null ? null : inNormals.ToArray();
        }

        public void SetNormals(Vector3[] inNormals)
        {
            normals = inNormals;
        }

        public void GetNormals(List<Vector3> normals)
        {
            normals.Clear();
            normals.AddRange(Attribute(_normals));
        }

        public void SetTangents(List<Vector4> inTangents)
        {
            tangents = inTangents == null ? null : inTangents.ToArray();
        }

        public void SetTangents(Vector4[] inTangents)
        {
            tangents = inTangents;
        }

        public void SetColors(List<Color> inColors)
        {
            colors = inColors == null ? null : inColors.ToArray();
        }

        public void SetColors(Color[] inColors)
        {
            colors = inColors;
        }

        public void SetColors(List<Color32> inColors)
        {
            colors32 = inColors == null ? null : inColors.ToArray();
        }

        public void SetColors(Color32[] inColors)
        {
            colors32 = inColors;
        }

        public void GetColors(List<Color> colors)
        {
            colors.Clear();
            colors.AddRange(Attribute(_colors));
        }

        public void GetColors(List<Color32> colors)
        {
            colors.Clear();
            colors.AddRange(colors32);
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            CheckChannel(channel);
            _uvs[channel] = Assign(uvs == null ? null : uvs.ToArray());
        }

        public void SetUVs(int channel, Vector2[] uvs)
        {
            CheckChannel(channel);
            _uvs[channel] = Assign(uvs);
        }

        public void GetUVs(int channel, List<Vector2> uvs)
        {
            CheckChannel(channel);
            uvs.Clear();
            uvs.AddRange(Attribute(_uvs[channel]));
        }

        private static void CheckChannel(int channel)
        {
            if (channel < 0 || channel > 7)
            {
                throw new ArgumentException("The uv index is invalid. Must be in the range 0 to 7.");
            }
        }

        private void CheckSubMesh(int submesh)
        {
            if (submesh < 0 || submesh >= _subMeshes.Count)
            {
                throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be greater or equal to 0 and less than subMeshCount.");
            }
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            SetIndices(triangles, MeshTopology.Triangles, submesh, true, 0);
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds, int baseVertex = 0)
        {
            SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        }

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            SetIndices(triangles == null ? null : triangles.ToArray(), MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        }

        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            SetIndices(indices == null ? null : indices.ToArray(), topology, submesh, calculateBounds, baseVertex);
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            SetIndices(indices, topology, submesh, true, 0);
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds, int baseVertex = 0)
        {
            CheckSubMesh(submesh);
            indices = indices ?? new int[0];
            foreach (var i in indices)
            {
                if (i + baseVertex < 0 || i + baseVertex >= _vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
            }
            if (topology == MeshTopology.Triangles && indices.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return;
            }
            var s = _subMeshes[submesh];
            s.Indices = (int[])indices.Clone();
            s.Topology = topology;
            s.BaseVertex = baseVertex;
            if (calculateBounds)
            {
                RecalculateBounds();
            }
        }

        public int[] GetIndices(int submesh)
        {
            return GetIndices(submesh, true);
        }

        public int[] GetIndices(int submesh, bool applyBaseVertex)
        {
            CheckSubMesh(submesh);
            var s = _subMeshes[submesh];
            var result = (int[])s.Indices.Clone();
            if (applyBaseVertex && s.BaseVertex != 0)
            {
                for (var i = 0; i < result.Length; i++)
                {
                    result[i] += s.BaseVertex;
                }
            }
            return result;
        }

        public void GetIndices(List<int> indices, int submesh, bool applyBaseVertex = true)
        {
            indices.Clear();
            indices.AddRange(GetIndices(submesh, applyBaseVertex));
        }

        public int[] GetTriangles(int submesh)
        {
            CheckSubMesh(submesh);
            return _subMeshes[submesh].Topology == MeshTopology.Triangles ? GetIndices(submesh) : new int[0];
        }

        public void GetTriangles(List<int> triangles, int submesh, bool applyBaseVertex = true)
        {
            CheckSubMesh(submesh);
            triangles.Clear();
            if (_subMeshes[submesh].Topology == MeshTopology.Triangles)
            {
                triangles.AddRange(GetIndices(submesh, applyBaseVertex));
            }
        }

        public MeshTopology GetTopology(int submesh)
        {
            CheckSubMesh(submesh);
            return _subMeshes[submesh].Topology;
        }

        public uint GetIndexCount(int submesh)
        {
            CheckSubMesh(submesh);
            return (uint)_subMeshes[submesh].Indices.Length;
        }

        public uint GetBaseVertex(int submesh)
        {
            CheckSubMesh(submesh);
            return (uint)_subMeshes[submesh].BaseVertex;
        }

        // Low-level vertex buffer: the layout says which attribute the data fills.
        public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes)
        {
            _layout = attributes == null || attributes.Length == 0 ? _layout : (VertexAttributeDescriptor[])attributes.Clone();
            var v = new Vector3[vertexCount];
            Array.Copy(_vertices, v, Math.Min(vertexCount, _vertices.Length));
            _vertices = v;
        }

        /// <summary>
        /// Only Vector3 data reaches the mesh, and only while the first layout attribute is
        /// Position. Any other element type, layout or stream is silently dropped. Unity copies the
        /// raw elements into the given vertex stream for any struct type.
        /// </summary>
        public void SetVertexBufferData<T>(T[] data, int dataStart, int meshBufferStart, int count, int stream = 0, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            if (data is Vector3[] positions && _layout.Length > 0 && _layout[0].attribute == VertexAttribute.Position)
            {
                if (meshBufferStart + count > _vertices.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(count), "Mesh vertex buffer is too small for the data.");
                }
                Array.Copy(positions, dataStart, _vertices, meshBufferStart, count);
                if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0)
                {
                    RecalculateBounds();
                }
            }
        }

        public void SetVertexBufferData<T>(List<T> data, int dataStart, int meshBufferStart, int count, int stream = 0, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            SetVertexBufferData(data.ToArray(), dataStart, meshBufferStart, count, stream, flags);
        }

        public void SetIndexBufferParams(int indexCount, IndexFormat format)
        {
            indexFormat = format;
            var b = new int[indexCount];
            Array.Copy(_indexBuffer, b, Math.Min(indexCount, _indexBuffer.Length));
            _indexBuffer = b;
        }

        public void SetIndexBufferData<T>(T[] data, int dataStart, int meshBufferStart, int count, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            if (meshBufferStart + count > _indexBuffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(count), "Mesh index buffer is too small for the data.");
            }
            for (var i = 0; i < count; i++)
            {
                _indexBuffer[meshBufferStart + i] = Convert.ToInt32(data[dataStart + i]);
            }
        }

        public void SetIndexBufferData<T>(List<T> data, int dataStart, int meshBufferStart, int count, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            SetIndexBufferData(data.ToArray(), dataStart, meshBufferStart, count, flags);
        }

        // A submesh takes its indices from the index buffer set with SetIndexBufferData.
        public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            CheckSubMesh(index);
            if (desc.indexStart < 0 || desc.indexCount < 0 || desc.indexStart + desc.indexCount > _indexBuffer.Length)
            {
                throw new ArgumentException("SubMesh index range is outside the index buffer.");
            }
            var s = _subMeshes[index];
            s.Indices = new int[desc.indexCount];
            Array.Copy(_indexBuffer, desc.indexStart, s.Indices, 0, desc.indexCount);
            s.Topology = desc.topology;
            s.BaseVertex = desc.baseVertex;
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0)
            {
                RecalculateBounds();
            }
        }

        public SubMeshDescriptor GetSubMesh(int index)
        {
            CheckSubMesh(index);
            var s = _subMeshes[index];
            var start = 0;
            for (var i = 0; i < index; i++)
            {
                start += _subMeshes[i].Indices.Length;
            }
            // indexStart is rebuilt as the sum of the earlier submeshes' index counts, not the
            // start that was given to SetSubMesh. vertexCount is the whole mesh's, and firstVertex
            // and bounds keep their defaults. Unity returns the descriptor it stored, with that
            // submesh's own vertex range and bounds.
            return new SubMeshDescriptor(start, s.Indices.Length, s.Topology) { baseVertex = s.BaseVertex, vertexCount = _vertices.Length };
        }

        // Instantiate gives the copy its own data.
        internal override Object CloneObject()
        {
            var copy = (Mesh)base.CloneObject();
            copy.CopyFrom(this);
            return copy;
        }

        internal Vector3[] VerticesRaw => _vertices;

        internal Vector2[] Uv0Raw => _uvs[0].Length == _vertices.Length ? _uvs[0] : null;

        // Copies every attribute and submesh of another mesh (the engine's mesh duplication).
        internal void CopyFrom(Mesh src)
        {
            _uvs = new Vector2[8][];
            _subMeshes = new List<SubMesh>();
            _vertices = (Vector3[])src._vertices.Clone();
            _normals = (Vector3[])src._normals.Clone();
            _tangents = (Vector4[])src._tangents.Clone();
            _colors = (Color[])src._colors.Clone();
            for (var i = 0; i < _uvs.Length; i++)
            {
                _uvs[i] = (Vector2[])src._uvs[i].Clone();
            }
            _subMeshes.Clear();
            foreach (var s in src._subMeshes)
            {
                _subMeshes.Add(new SubMesh { Indices = (int[])s.Indices.Clone(), Topology = s.Topology, BaseVertex = s.BaseVertex });
            }
            _indexBuffer = (int[])src._indexBuffer.Clone();
            _layout = (VertexAttributeDescriptor[])src._layout.Clone();
            indexFormat = src.indexFormat;
            _bounds = src._bounds;
        }

        // Appends the given meshes (optionally transformed) into this one.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            // Only positions and normals of the sources are carried over, and their UVs, colors
            // and tangents are dropped. Unity combines those attributes as well.
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var subs = new List<SubMesh>();
            var merged = new List<int>();
            foreach (var ci in combine)
            {
                if (ci.mesh == null)
                {
                    continue;
                }
                var offset = verts.Count;
                var srcNormals = ci.mesh.normals;
                var srcVerts = ci.mesh._vertices;
                for (var i = 0; i < srcVerts.Length; i++)
                {
                    verts.Add(useMatrices ? ci.transform.MultiplyPoint3x4(srcVerts[i]) : srcVerts[i]);
                    if (srcNormals.Length == srcVerts.Length)
                    {
                        norms.Add(useMatrices ? ci.transform.MultiplyVector(srcNormals[i]).normalized : srcNormals[i]);
                    }
                }
                var idx = ci.mesh.GetIndices(ci.subMeshIndex);
                for (var i = 0; i < idx.Length; i++)
                {
                    idx[i] += offset;
                }
                if (mergeSubMeshes)
                {
                    merged.AddRange(idx);
                }
                else
                {
                    subs.Add(new SubMesh { Indices = idx, Topology = ci.mesh.GetTopology(ci.subMeshIndex) });
                }
            }
            Clear();
            _vertices = verts.ToArray();
            _normals = norms.Count == verts.Count ? norms.ToArray() : new Vector3[0];
            _subMeshes.Clear();
            if (mergeSubMeshes)
            {
                _subMeshes.Add(new SubMesh { Indices = merged.ToArray() });
            }
            else
            {
                _subMeshes.AddRange(subs);
            }
            RecalculateBounds();
        }
    }
}
