/*
 * Exports the loaded file's active model as a Wavefront OBJ file with a companion MTL file.
 * WriteSceneAsObjAsync runs two phases. CollectSceneData walks the part hierarchy breadth-first
 * through a queue, adding world-space vertices, normals and UVs to one shared ObjData and grouping
 * triangles into one sub-mesh per LDraw color code. WriteObjData then writes one material per
 * sub-mesh and the OBJ lines. Both phases yield to the player loop after a fixed number of items
 * and report progress only at those points. Vertex colors are mapped to LDraw codes through a
 * static cache shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Services.LDraw;
using Studio.Application.Services;
using Studio.DataModel;
using Studio.DataModel.Info;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace Script.Services
{
    public class ObjSceneWriterService: IObjSceneWriterService
    {
        private readonly ILoadedFileService _loadedFileService;
        private readonly IColorLibrary _colorLibrary;
        private readonly ILDrawModelMeshService _meshService;

        /// <summary>
        /// Static cache from exact vertex Color to LDraw code, kept across exports and instances so
        /// each distinct color is looked up in the color library once.
        /// </summary>
        private static readonly Dictionary<Color, int> s_ColorToLDraw = new Dictionary<Color, int>();

        /// <summary>
        /// Work budgets: after this many parts (or the line budget below, when writing) the export
        /// yields one frame and reports progress.
        /// </summary>
        private const int k_MaxPartsProcessedPerFrame = 100;
        private const int k_MaxLinesWrittenPerFrame = 10000;

        public ObjSceneWriterService(ILoadedFileService loadedFileService, IColorLibrary colorLibrary, ILDrawModelMeshService meshService)
        {
            _loadedFileService = loadedFileService;
            _colorLibrary = colorLibrary;
            _meshService = meshService;
        }

        public async UniTask WriteSceneAsObjAsync(string objPath, Matrix4x4 transform, IProgress<BasicProgressData> progress = null)
        {
            // Rotating 180 degrees about X maps (x,y,z) to (x,-y,-z), and the scale then negates
            // x, so a point (1,2,3) ends at (-1,-2,-3). This mirrors handedness, which is why
            // triangle indices are written in reverse order later.
            var transformUnityToLDraw = Matrix4x4.Scale(new Vector3(-1, 1, 1)) * Matrix4x4.Rotate(Quaternion.Euler(180, 0, 0));
            // The caller's transform is applied first and the conversion second, because it is on
            // the right of the product.
            var objData = await CollectSceneData(transformUnityToLDraw * transform, progress);
            await WriteObjData(objPath, objData, progress);
        }

        private async UniTask<ObjData> CollectSceneData(Matrix4x4 transform, IProgress<BasicProgressData> progress)
        {
            var objData = new ObjData();
            var meshToObjMap = new Dictionary<int, ObjSubMesh>();
            var vertexList = new List<Vector3>();
            var normalList = new List<Vector3>();
            var uvList = new List<Vector2>();
            var colorList = new List<Color>();
            var indexList = new List<int>();
            // Seeds the queue with the top-level parts of every step, using the combined root
            // transform and parent color 0.
            var partQueue = new Queue<QueuedPart>(_loadedFileService.LoadedFile.ActiveModel.Steps.SelectMany(s => s.SubParts).Select(p => new QueuedPart { Part = p, ParentTransform = transform, ParentColor = 0 }));
            var processedThisFrame = 0;
            var processedItems = 0;
            // TotalBricks is only the progress denominator; processedItems counts every dequeued
            // item, nested sub-parts and null-model parts included.
            var total = _loadedFileService.LoadedFile.ActiveModel.TotalBricks;
            while (partQueue.TryDequeue(out var item))
            {
                AddPartToObjData(item, vertexList, normalList, uvList, colorList, indexList, objData, meshToObjMap, partQueue);
                processedItems++;
                processedThisFrame++;
                if (processedThisFrame >= k_MaxPartsProcessedPerFrame)
                {
                    // With fewer than 100 dequeued items, the loop never reaches this point, so no
                    // collection progress is reported.
                    await UniTask.Yield();
                    processedThisFrame = 0;
                    progress?.Report(new BasicProgressData(total, processedItems, "Collecting model data"));
                }
            }

            return objData;
        }


        private void AddPartToObjData(QueuedPart item, List<Vector3> vertexList, List<Vector3> normalList,
            List<Vector2> uvList, List<Color> colorList, List<int> indexList, ObjData objData,
            Dictionary<int, ObjSubMesh> subMeshes, Queue<QueuedPart> partQueue)
        {
            if (item.Part.Model == null)
            {
                return;
            }
            // Composes this part's matrix under its parent's accumulated transform, so nested
            // parts land in world space.
            var transform = item.ParentTransform * item.Part.TransformMatrix;
            // A part using CURRENT_COLOUR inherits the color its parent resolved, so inheritance
            // carries down any number of levels.
            var partColor = item.Part.ColorCode == LDrawConsts.CURRENT_COLOUR ? item.ParentColor : item.Part.ColorCode;

            // Appends one mesh's vertices to objData and its triangles to the per-color
            // sub-meshes. It captures this part's transform and partColor.
            void AddVertexArray(Mesh mesh, int[] colorIds)
            {
                if (!mesh)
                {
                    return;
                }

                // These lists are scratch buffers shared across all calls, cleared so no data from
                // the previous mesh remains.
                vertexList.Clear();
                normalList.Clear();
                uvList.Clear();
                colorList.Clear();
                
                mesh.GetVertices(vertexList);
                mesh.GetNormals(normalList);
                mesh.GetUVs(0, uvList);
                mesh.GetColors(colorList);
                
                // Base offset into the global vertex list: if 500 vertices already exist, local
                // index 3 becomes 503.
                var verticesCount = objData.Vertices.Count;

                // Normals and UVs are padded with zeros when missing, so all three lists stay the
                // same length. The face lines depend on this because they reuse one index for v,
                // vt and vn.
                for (var i = 0; i < vertexList.Count; i++)
                {
                    objData.Vertices.Add(transform.MultiplyPoint(vertexList[i]));
                    if (i < normalList.Count)
                    {
                        // MultiplyVector drops translation. The result is not renormalized, so a
                        // scaled transform leaves normals unnormalized.
                        objData.Normals.Add(transform.MultiplyVector(normalList[i]));
                    }
                    else
                    {
                        objData.Normals.Add(Vector3.zero);
                    }
                    if (i < uvList.Count)
                    {
                        objData.UVs.Add(uvList[i]);
                    }
                    else
                    {
                        objData.UVs.Add(Vector2.zero);
                    }
                }

                indexList.Clear();
                // Only sub-mesh 0's triangles are read.
                mesh.GetTriangles(indexList, 0);
                for (var i = 0; i < indexList.Count; i += 3)
                {
                    var p0 = indexList[i];
                    var p1 = indexList[i + 1];
                    var p2 = indexList[i + 2];
                    var triangleColorId = partColor;
                    // A triangle takes the color of its first vertex when the mesh has vertex
                    // colors; otherwise it uses the part's resolved color.
                    if (colorList.Count > p0)
                    {
                        // LDraw allows various colors in the same mesh (NormalNN mode)
                        var vertexColor = colorList[p0];
                        if (!s_ColorToLDraw.TryGetValue(vertexColor, out triangleColorId))
                        {
                            triangleColorId = _colorLibrary.GetLDrawCodeForColor(vertexColor);
                            s_ColorToLDraw[vertexColor] = triangleColorId;
                        }
                    }
                    // Sub-meshes are keyed by color code across the whole scene, so all parts with
                    // the same color share one. They are created in first-seen order, which is
                    // also the order they are written.
                    if (!subMeshes.TryGetValue(triangleColorId, out var subMesh))
                    {
                        subMesh = new ObjSubMesh
                        {
                            MaterialName = triangleColorId.ToString(),
                            ColorId = triangleColorId
                        };
                        subMeshes[triangleColorId] = subMesh;
                        objData.SubsMeshes.Add(subMesh);
                    }
                    
                    // We might need to flip our rotation matrix differently, but here we just flip the indices instead
                    subMesh.Triangles.Add(p2 + verticesCount);
                    subMesh.Triangles.Add(p1 + verticesCount);
                    subMesh.Triangles.Add(p0 + verticesCount);
                }
            }

            // Flattened models contribute their face meshes directly and queue their
            // dividing-vertex sub-parts. Sub-models only queue their step sub-parts. A model that
            // is neither adds nothing.
            if (item.Part.Model.IsFlattened)
            {
                // Faces, Colored faces
                var meshSet = _meshService.GetMeshSetForModel(item.Part.Model);
                AddVertexArray(meshSet.FaceMesh, null);
                AddVertexArray(meshSet.ColoredFaceMesh, item.Part.Model.ColoredFaceColorIds);
                
                if (item.Part.Model.subPartsForDividingVertex != null)
                {
                    foreach (var subPart in item.Part.Model.subPartsForDividingVertex)
                    {
                        // Children get this part's composed transform and resolved color, and are
                        // handled later in breadth-first order.
                        partQueue.Enqueue(new QueuedPart { Part = subPart, ParentTransform = transform, ParentColor = partColor });
                    }
                }
            }
            else if (item.Part.Model.IsRenderedAsSubModel)
            {
                // Step part users
                foreach (var step in item.Part.Model.Steps)
                {
                    foreach (var subPart in step.SubParts)
                    {
                        partQueue.Enqueue(new QueuedPart { Part = subPart, ParentTransform = transform, ParentColor = partColor });
                    }
                }
            }
        }

        /// <summary>
        /// Accumulated export geometry. Vertices, Normals and UVs are parallel lists: entry i in
        /// each describes the same vertex.
        /// </summary>
        private class ObjData
        {
            public readonly List<Vector3> Vertices = new List<Vector3>();
            public readonly List<Vector3> Normals = new List<Vector3>();
            public readonly List<Vector2> UVs = new List<Vector2>();
            public readonly List<ObjSubMesh> SubsMeshes = new List<ObjSubMesh>();
        }
        /// <summary>
        /// One material group. Triangles holds 0-based global vertex indices in consecutive
        /// triples.
        /// </summary>
        private class ObjSubMesh
        {
            public string MaterialName;
            public int ColorId;
            public readonly List<int> Triangles = new List<int>();
        }

        /// <summary>
        /// A pending part, carrying the accumulated transform and inherited color of the parent
        /// that queued it.
        /// </summary>
        private struct QueuedPart
        {
            public LDrawPart Part;
            public Matrix4x4 ParentTransform;
            public int ParentColor;
        }

        private async UniTask WriteObjData(string objPath, ObjData objData, IProgress<Studio.DataModel.Info.BasicProgressData> progress)
        {
            var objFileName = Path.GetFileNameWithoutExtension(objPath);
            // Both files are created or overwritten. The MTL sits beside the OBJ, with the same
            // name and a .mtl extension.
            using (var writer = new StreamWriter(objPath))
            using (var mtlWriter = new StreamWriter(Path.ChangeExtension(objPath, ".mtl")))
            {
                foreach (var subMesh in objData.SubsMeshes)
                {
                    // The linear-space color becomes the diffuse Kd entry. Invariant formatting
                    // keeps '.' as the decimal separator in every culture.
                    var color = _colorLibrary.GetColorForLDrawCode(subMesh.ColorId).linear;
                    mtlWriter.WriteLine($"newmtl {subMesh.MaterialName}");
                    mtlWriter.WriteLine(FormattableString.Invariant($"Kd {color.r} {color.g} {color.b}"));
                }
                
                // The library is referenced by file name only, so the MTL must stay in the same
                // folder as the OBJ.
                writer.WriteLine($"mtllib {objFileName}.mtl");
                // Counts one line per v, vn and vt entry plus one per triangle. For example, 1000
                // vertices and 600 triangle indices give 3000 + 200 = 3200.
                int totalLinesToWrite = objData.Vertices.Count + objData.Normals.Count + objData.UVs.Count
                                        + objData.SubsMeshes.Sum(subMesh => subMesh.Triangles.Count)/3;
                var linesWritten = 0;
                var linesWrittenThisFrame = 0;
                foreach (var v in objData.Vertices)
                {
                    writer.WriteLine(FormattableString.Invariant($"v {v.x} {v.y} {v.z}"));
                    linesWritten++;
                    linesWrittenThisFrame++;
                    if (linesWrittenThisFrame >= k_MaxLinesWrittenPerFrame)
                    {
                        await UniTask.Yield();
                        linesWrittenThisFrame = 0;
                        progress?.Report(new BasicProgressData(totalLinesToWrite, linesWritten, "Writing model data"));
                    }
                }
                foreach (var vn in objData.Normals)
                {
                    writer.WriteLine(FormattableString.Invariant($"vn {vn.x} {vn.y} {vn.z}"));
                    linesWritten++;
                    linesWrittenThisFrame++;
                    if (linesWrittenThisFrame >= k_MaxLinesWrittenPerFrame)
                    {
                        await UniTask.Yield();
                        linesWrittenThisFrame = 0;
                        progress?.Report(new BasicProgressData(totalLinesToWrite, linesWritten, "Writing model data"));
                    }
                }
                foreach (var uv in objData.UVs)
                {
                    writer.WriteLine(FormattableString.Invariant($"vt {uv.x} {uv.y}"));
                    linesWritten++;
                    linesWrittenThisFrame++;
                    if (linesWrittenThisFrame >= k_MaxLinesWrittenPerFrame)
                    {
                        await UniTask.Yield();
                        linesWrittenThisFrame = 0;
                        progress?.Report(new BasicProgressData(totalLinesToWrite, linesWritten, "Writing model data"));
                    }
                }
                foreach (var subMesh in objData.SubsMeshes)
                {
                    // Each group starts with usemtl, so the faces that follow take that material's
                    // color.
                    writer.WriteLine($"usemtl {subMesh.MaterialName}");
                    for (int i = 0; i < subMesh.Triangles.Count; i += 3)
                    {
                        // OBJ indices start at 1, hence the +1. Because the lists are parallel,
                        // the same number indexes the vertex, UV and normal.
                        var p0 = subMesh.Triangles[i] + 1;
                        var p1 = subMesh.Triangles[i + 1] + 1 ;
                        var p2 = subMesh.Triangles[i + 2] + 1 ;
                        writer.WriteLine($"f {p0}/{p0}/{p0} {p1}/{p1}/{p1} {p2}/{p2}/{p2}");
                        linesWritten++;
                        linesWrittenThisFrame++;
                        if (linesWrittenThisFrame >= k_MaxLinesWrittenPerFrame)
                        {
                            await UniTask.Yield();
                            linesWrittenThisFrame = 0;
                            progress?.Report(new BasicProgressData(totalLinesToWrite, linesWritten, "Writing model data"));
                        }
                    }
                }
            }
        }
    }
}
