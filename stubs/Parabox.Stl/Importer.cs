// Stand-in for pb_Stl's Importer (namespace Parabox.Stl): reads a binary or ASCII STL file into engine
// meshes. The file's coordinates (handedness and up axis as given) are turned into the engine's
// left-handed, Y-up space; triangles keep facing outwards. A mesh holds at most 65535 vertices, so a
// large file comes back as several meshes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace Parabox.Stl
{
    public static class Importer
    {
        private const int MaxVerticesPerMesh = 65535;

        private struct Facet
        {
            public Vector3 Normal;
            public Vector3 A;
            public Vector3 B;
            public Vector3 C;
        }

        // smooth: vertices at the same position are shared and get the average of their faces'
        // normals; otherwise every triangle has its own three vertices and its face normal.
        public static Mesh[] Import(string path, CoordinateSpace space, UpAxis axis, bool smooth)
        {
            var bytes = File.ReadAllBytes(path);
            var facets = IsBinary(bytes) ? ReadBinary(bytes) : ReadAscii(bytes);
            Convert(facets, space, axis);
            return BuildMeshes(facets, smooth, Path.GetFileNameWithoutExtension(path));
        }

        // A binary file is an 80-byte header, a triangle count and 50 bytes per triangle. ASCII files
        // start with "solid", but so do some binary headers, so the size decides.
        private static bool IsBinary(byte[] bytes)
        {
            if (bytes.Length >= 84)
            {
                var count = BitConverter.ToUInt32(bytes, 80);
                if (84L + 50L * count == bytes.Length)
                {
                    return true;
                }
            }
            var head = Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 512)).TrimStart();
            if (head.StartsWith("solid", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (bytes.Length < 84)
            {
                throw new InvalidDataException("Not an STL file: too short for a binary header and not ASCII.");
            }
            return true;
        }

        private static List<Facet> ReadBinary(byte[] bytes)
        {
            var count = BitConverter.ToUInt32(bytes, 80);
            if (84L + 50L * count > bytes.Length)
            {
                throw new InvalidDataException("Binary STL file is cut short: " + count + " triangles announced.");
            }
            var facets = new List<Facet>((int)count);
            var offset = 84;
            for (var i = 0; i < count; i++)
            {
                facets.Add(new Facet
                {
                    Normal = ReadVector(bytes, offset),
                    A = ReadVector(bytes, offset + 12),
                    B = ReadVector(bytes, offset + 24),
                    C = ReadVector(bytes, offset + 36)
                });
                offset += 50;
            }
            return facets;
        }

        private static Vector3 ReadVector(byte[] bytes, int offset)
        {
            return new Vector3(
                BitConverter.ToSingle(bytes, offset),
                BitConverter.ToSingle(bytes, offset + 4),
                BitConverter.ToSingle(bytes, offset + 8));
        }

        // facet normal nx ny nz / outer loop / vertex x y z (x3) / endloop / endfacet
        private static List<Facet> ReadAscii(byte[] bytes)
        {
            var facets = new List<Facet>();
            var text = Encoding.ASCII.GetString(bytes);
            var vertices = new List<Vector3>(3);
            var normal = Vector3.zero;
            var lineNumber = 0;
            foreach (var rawLine in text.Split('\n'))
            {
                lineNumber++;
                var parts = rawLine.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                {
                    continue;
                }
                switch (parts[0].ToLowerInvariant())
                {
                    case "facet":
                        vertices.Clear();
                        normal = parts.Length >= 5 && parts[1].ToLowerInvariant() == "normal"
                            ? ParseVector(parts, 2, lineNumber)
                            : Vector3.zero;
                        break;
                    case "vertex":
                        vertices.Add(ParseVector(parts, 1, lineNumber));
                        break;
                    case "endfacet":
                        if (vertices.Count != 3)
                        {
                            throw new InvalidDataException("ASCII STL line " + lineNumber + ": a facet has " + vertices.Count + " vertices, not 3.");
                        }
                        facets.Add(new Facet { Normal = normal, A = vertices[0], B = vertices[1], C = vertices[2] });
                        vertices.Clear();
                        break;
                }
            }
            return facets;
        }

        private static Vector3 ParseVector(string[] parts, int start, int lineNumber)
        {
            if (parts.Length < start + 3)
            {
                throw new InvalidDataException("ASCII STL line " + lineNumber + ": three numbers expected.");
            }
            return new Vector3(
                float.Parse(parts[start], NumberStyles.Float, CultureInfo.InvariantCulture),
                float.Parse(parts[start + 1], NumberStyles.Float, CultureInfo.InvariantCulture),
                float.Parse(parts[start + 2], NumberStyles.Float, CultureInfo.InvariantCulture));
        }

        // The up axis is swapped onto Y; if the result still has the wrong handedness for the engine
        // (left-handed), Z is negated. Where the whole change mirrors the model, the winding is
        // reversed so the faces keep pointing outwards.
        private static void Convert(List<Facet> facets, CoordinateSpace space, UpAxis axis)
        {
            var swapMirrors = axis != UpAxis.Y;
            var mirrors = space == CoordinateSpace.Right;
            var negateZ = swapMirrors != mirrors;
            Func<Vector3, Vector3> map = v =>
            {
                switch (axis)
                {
                    case UpAxis.X:
                        v = new Vector3(v.y, v.x, v.z);
                        break;
                    case UpAxis.Z:
                        v = new Vector3(v.x, v.z, v.y);
                        break;
                }
                return negateZ ? new Vector3(v.x, v.y, -v.z) : v;
            };
            for (var i = 0; i < facets.Count; i++)
            {
                var f = facets[i];
                var a = map(f.A);
                var b = map(f.B);
                var c = map(f.C);
                facets[i] = mirrors
                    ? new Facet { Normal = map(f.Normal), A = a, B = c, C = b }
                    : new Facet { Normal = map(f.Normal), A = a, B = b, C = c };
            }
        }

        private static Vector3 FaceNormal(Facet f)
        {
            var n = Vector3.Cross(f.B - f.A, f.C - f.A);
            if (n.sqrMagnitude > 0f)
            {
                return n.normalized;
            }
            return f.Normal.sqrMagnitude > 0f ? f.Normal.normalized : Vector3.zero;
        }

        private static Mesh[] BuildMeshes(List<Facet> facets, bool smooth, string name)
        {
            var meshes = new List<Mesh>();
            var trianglesPerMesh = MaxVerticesPerMesh / 3;
            var start = 0;
            do
            {
                var count = Math.Min(trianglesPerMesh, facets.Count - start);
                var vertices = new List<Vector3>(count * 3);
                var normals = new List<Vector3>(count * 3);
                var triangles = new int[count * 3];
                var shared = smooth ? new Dictionary<Vector3, int>() : null;
                for (var i = 0; i < count; i++)
                {
                    var f = facets[start + i];
                    var n = FaceNormal(f);
                    var corners = new[] { f.A, f.B, f.C };
                    for (var k = 0; k < 3; k++)
                    {
                        int index;
                        if (shared != null && shared.TryGetValue(corners[k], out index))
                        {
                            normals[index] += n;
                        }
                        else
                        {
                            index = vertices.Count;
                            vertices.Add(corners[k]);
                            normals.Add(n);
                            if (shared != null)
                            {
                                shared.Add(corners[k], index);
                            }
                        }
                        triangles[i * 3 + k] = index;
                    }
                }
                if (smooth)
                {
                    for (var i = 0; i < normals.Count; i++)
                    {
                        normals[i] = normals[i].normalized;
                    }
                }
                var mesh = new Mesh();
                mesh.name = meshes.Count == 0 ? name : name + "(" + meshes.Count + ")";
                mesh.vertices = vertices.ToArray();
                mesh.normals = normals.ToArray();
                mesh.triangles = triangles;
                meshes.Add(mesh);
                start += trianglesPerMesh;
            }
            while (start < facets.Count);
            return meshes.ToArray();
        }
    }
}
