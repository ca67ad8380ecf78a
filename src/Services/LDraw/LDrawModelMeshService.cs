/*
 * Builds Unity meshes from LDraw models and caches one MeshSet per model, so repeated requests for
 * the same model share one set of meshes. On first request it subscribes to the model's
 * CustomMeshChanged and CachedDataDisposed events. A change rebuilds the cached set in place. A
 * disposal destroys the set's meshes, drops the cache entry and unsubscribes. BuildMeshes either
 * takes the model's custom face, edge and collider meshes, or flattens the model when needed and
 * builds face, colored-face and edge meshes from its arrays. Disposing the service disposes every
 * cached set and clears the static Instance.
 */
using System;
using System.Collections.Generic;
using Studio.Application.Services;
using UnityEngine;
using UnityEngine.Rendering;

namespace Services.LDraw
{
    public class LDrawModelMeshService : ILDrawModelMeshService, IDisposable
    {
        private readonly IColorLibrary _colorLibrary;
        private readonly ILDrawModelFlattener _flattener;

        private bool _isDisposed = false;
        /// <summary>
        /// An entry exists exactly while the service is subscribed to that model's two events;
        /// entries leave only through HandleCachedDataDisposed or Dispose.
        /// </summary>
        private readonly Dictionary<LDrawModel, MeshSet> _cache = new();

        public LDrawModelMeshService(IColorLibrary colorLibrary, ILDrawModelFlattener flattener)
        {
            _colorLibrary = colorLibrary;
            _flattener = flattener;

            // The newest constructed service replaces any earlier one as the static instance;
            // Dispose sets it back to null.
            ILDrawModelMeshService.Instance = this;
        }

        public IMeshSet GetMeshSetForModel(LDrawModel model)
        {
            // After disposal no set is built or cached, so callers must cope with a null result.
            if (_isDisposed)
            {
                Debug.LogWarning("LDrawModelMeshService: Attempted to get mesh for model after service was disposed.");
                return null;
            }

            if (!_cache.TryGetValue(model, out var meshSet))
            {
                // Create a new mesh set
                meshSet = new MeshSet(model);

                // Subscribing only when the entry is created keeps each handler attached once per
                // model, however often the model is requested.
                model.CustomMeshChanged += HandleCustomMeshChanged;
                model.CachedDataDisposed += HandleCachedDataDisposed;

                // Dynamically create the meshes for each mesh set
                BuildMeshes(meshSet, model);

                _cache[model] = meshSet;
            }

            return meshSet;
        }

        private void HandleCustomMeshChanged(LDrawModel model)
        {
            RebuildMeshSetForModel(model);
        }

        private void HandleCachedDataDisposed(LDrawModel model)
        {
            if (_isDisposed)
                return;

            // A second disposal notice for the same model finds no entry and does nothing.
            if (_cache.TryGetValue(model, out var meshSet))
            {
                // The set is disposed before the entry is removed, so its Disposed listeners fire
                // while the set is still reachable through the cache.
                meshSet.Dispose();
                _cache.Remove(model);

                model.CustomMeshChanged -= HandleCustomMeshChanged;
                model.CachedDataDisposed -= HandleCachedDataDisposed;
            }
        }

        /// <summary>
        /// Rebuild a pre-existing mesh set for a model.
        /// </summary>
        private void RebuildMeshSetForModel(LDrawModel model)
        {
            if (_isDisposed)
            {
                Debug.LogWarning("LDrawModelMeshService: Attempted to rebuild mesh for model after service was disposed.");
                return;
            }

            // Models that were never requested, or were already dropped, are ignored, so a change
            // event never creates a new set.
            if (!_cache.TryGetValue(model, out var meshSet))
                return;

            // The same MeshSet object is refilled, so holders of the IMeshSet pick up the new
            // meshes through its Changed event and need no new reference.
            BuildMeshes(meshSet, model);
        }

        private void BuildMeshes(MeshSet meshSet, LDrawModel model)
        {
            // Locking on the set serializes concurrent builds for one model so their SetMeshes
            // calls cannot interleave.
            lock (meshSet)
            {
                Mesh faceMesh = null, coloredFaceMesh = null, edgeMesh = null;

                // Custom meshes are used only when both conditions hold; a generated-mesh model
                // without a custom face mesh is built from its arrays like any other.
                bool usingCustomMesh = model.IsModelForGeneratedMesh && model.CustomMeshForFace != null;

                // Flattening is skipped on the custom path, because that path reads none of the
                // flattened arrays.
                if (!usingCustomMesh && !model.IsFlattened)
                {
                    _flattener.FlattenModel(model);
                }

                // If the model has a custom mesh set, use that for faces
                if (usingCustomMesh)
                {
                    faceMesh = model.CustomMeshForFace;
                }
                else
                {
                    // If any faces exist, make a mesh
                    if (model?.FaceVertices is { Length: > 0 } && model?.FaceIndices is { Length: > 0 })
                    {
                        // Initial mesh creation
                        faceMesh = new Mesh();
                        faceMesh.name = model.FileName + "_Face";
                        // A UInt16 index can address vertices 0 to 65535, so, for example, 70000
                        // vertices switch the mesh to UInt32 indices.
                        faceMesh.indexFormat = model.FaceVertices.Length > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
                        faceMesh.vertices = model.FaceVertices;
                        faceMesh.subMeshCount = 1;
                        // Vertices are assigned before SetIndices because Unity checks each index
                        // against the current vertex count.
                        faceMesh.SetIndices(model.FaceIndices, MeshTopology.Triangles, 0);

                        // Normals stored on the model are used as-is; otherwise Unity derives them
                        // from the triangles, and those derived normals then feed the triplanar
                        // UVs.
                        if (model.FaceNormals != null)
                            faceMesh.normals = model.FaceNormals;
                        else
                            faceMesh.RecalculateNormals();

                        // Calculate the UVs for the mesh using triplanar mapping
                        faceMesh.uv = CalculateTriplanarTextureUVs(model.FaceVertices, model.FaceNormals ?? faceMesh.normals);

                        // Finally, use the original UVs for the mesh
                        if (model.FaceUVs != null)
                            faceMesh.uv2 = model.FaceUVs;
                    }
                }

                // On the custom path ColoredFaceMesh stays null.
                if (!usingCustomMesh)
                {
                    // If any faces exist, make a mesh
                    if (model?.ColoredFaceVertices is { Length: > 0 } && model?.ColoredFaceIndices is { Length: > 0 })
                    {
                        // Initial mesh creation
                        coloredFaceMesh = new Mesh();
                        coloredFaceMesh.name = model.FileName + "_ColoredFace";
                        coloredFaceMesh.indexFormat = model.ColoredFaceVertices.Length > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
                        coloredFaceMesh.vertices = model.ColoredFaceVertices;
                        coloredFaceMesh.subMeshCount = 1;
                        coloredFaceMesh.SetIndices(model.ColoredFaceIndices, MeshTopology.Triangles, 0);

                        if (model.ColoredFaceNormals != null)
                            coloredFaceMesh.normals = model.ColoredFaceNormals;
                        else
                            coloredFaceMesh.RecalculateNormals();

                        // Calculate the UVs for the mesh using triplanar mapping
                        coloredFaceMesh.uv = CalculateTriplanarTextureUVs(model.ColoredFaceVertices, model.ColoredFaceNormals ?? coloredFaceMesh.normals);

                        // We still store actual vertex colors across the mesh in addition to using the color underlay system.
                        Color[] colors = new Color[model.ColoredFaceColorIds.Length];
                        // Each color id is looked up separately, so the colors array has exactly
                        // as many entries as ColoredFaceColorIds.
                        for (int i = 0; i < model.ColoredFaceColorIds.Length; i++)
                            colors[i] = _colorLibrary.GetColorForLDrawCode(model.ColoredFaceColorIds[i]);

                        coloredFaceMesh.colors = colors;
                    }
                }

                // If the model has a custom mesh set, use that for edges
                if (usingCustomMesh)
                {
                    // This may be null if the model has no custom edge mesh; the set then has no
                    // edges.
                    edgeMesh = model.CustomMeshForEdge;
                }
                else
                {
                    // If any edges exist, make a mesh
                    if (model?.EdgeVertices is { Length: > 0 } && model?.EdgeIndices is { Length: > 0 })
                    {
                        edgeMesh = new Mesh();
                        edgeMesh.name = model.FileName + "_Edge";
                        edgeMesh.indexFormat = model.EdgeVertices.Length > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
                        edgeMesh.vertices = model.EdgeVertices;
                        edgeMesh.subMeshCount = 1;
                        // With Lines topology each consecutive pair of indices forms one segment.
                        edgeMesh.SetIndices(model.EdgeIndices, MeshTopology.Lines, 0);
                    }
                }

                // See if we have a colliderMesh or not
                Mesh colliderMesh = model.IsModelForGeneratedMesh ? model.CustomMeshForCollider : null;

                // Finally, set all our meshes
                meshSet.SetMeshes(faceMesh, coloredFaceMesh, edgeMesh, colliderMesh);
            }
        }

        /// <summary>
        /// Projects each vertex onto the plane facing the largest component of its normal; the
        /// vertex and normal arrays are indexed in parallel, so normals must be at least as long as
        /// vertexArray.
        /// </summary>
        private Vector2[] CalculateTriplanarTextureUVs(Vector3[] vertexArray, Vector3[] normals)
        {
            Vector2[] uvs = new Vector2[vertexArray.Length];

            for (int k = 0; k < uvs.Length; k++)
            {
                Vector3 normal = normals[k];
                Vector3 vertex = vertexArray[k];

                float x = Mathf.Abs(normal.x);
                float y = Mathf.Abs(normal.y);
                float z = Mathf.Abs(normal.z);

                float v, u;
                // Ties go to the earlier axis. For example, a normal of (0.7, 0.7, 0) takes the x
                // branch and yields (y, z), while (0, 0.9, 0.3) takes the y branch and yields (z,
                // x).
                if (x >= y && x >= z)
                {
                    v = vertex.y;
                    u = vertex.z;
                }
                else
                {
                    if (y >= x && y >= z)
                    {
                        v = vertex.z;
                        u = vertex.x;
                    }
                    else
                    {
                        v = vertex.x;
                        u = vertex.y;
                    }
                }

                // The vector is built as (v, u), so the first UV component holds the value named
                // v.
                uvs[k] = new Vector2(v, u);
            }


            return uvs;
        }

        public void Dispose()
        {
            // Each set is disposed, raising its Disposed event, and its model is unsubscribed
            // before the cache is emptied.
            foreach (var entry in _cache)
            {
                entry.Value.Dispose();
                entry.Key.CustomMeshChanged -= HandleCustomMeshChanged;
                entry.Key.CachedDataDisposed -= HandleCachedDataDisposed;
            }
            _cache.Clear();
            _isDisposed = true;

            // Nulling the static Instance stops code that reaches the service through
            // ILDrawModelMeshService.Instance from using a disposed service.
            ILDrawModelMeshService.Instance = null;
        }

        /// <summary>
        /// Holds the current meshes for one model and destroys the ones it built. The model's own
        /// custom meshes are left alone because the model owns them.
        /// </summary>
        private class MeshSet : IMeshSet
        {
            public LDrawModel Model { get; }
            public Mesh FaceMesh { get; private set; }
            public Mesh ColoredFaceMesh { get; private set; }
            public Mesh EdgeMesh { get; private set; }
            public Mesh ColliderMesh { get; private set; }

            public event Action Changed;
            public event Action Disposed;
            /// <summary>
            /// Set to false once by Dispose; after that, both Dispose and SetMeshes only log and
            /// return.
            /// </summary>
            public bool IsValid { get; private set; } = true;

            public MeshSet(LDrawModel model)
            {
                Model = model;
            }

            private void ClearMeshes()
            {
                // The comparison is made against the model's current custom meshes. The
                // colored-face mesh never comes from the model, so it is always destroyed.
                if (FaceMesh != null && FaceMesh != Model.CustomMeshForFace) UnityEngine.Object.DestroyImmediate(FaceMesh);
                if (ColoredFaceMesh != null) UnityEngine.Object.DestroyImmediate(ColoredFaceMesh);
                if (EdgeMesh != null && EdgeMesh != Model.CustomMeshForEdge) UnityEngine.Object.DestroyImmediate(EdgeMesh);
                if (ColliderMesh != null && ColliderMesh != Model.CustomMeshForCollider) UnityEngine.Object.DestroyImmediate(ColliderMesh);

                FaceMesh = null;
                ColoredFaceMesh = null;
                EdgeMesh = null;
                ColliderMesh = null;
            }

            public void Dispose()
            {
                if (!IsValid)
                {
                    Debug.LogWarning($"MeshSet: Attempted to dispose a disposed MeshSet.");
                    return;
                }
                // Listeners are notified before ClearMeshes, so they can still read the meshes
                // that are about to be destroyed.
                Disposed?.Invoke();
                ClearMeshes();
                IsValid = false;
            }

            public void SetMeshes(Mesh faceMesh, Mesh coloredFaceMesh, Mesh edgeMesh, Mesh colliderMesh)
            {
                if (!IsValid)
                {
                    Debug.LogError($"MeshSet: Attempted to set meshes on a disposed MeshSet.");
                    return;
                }
                // Old built meshes are destroyed immediately before the new ones are stored;
                // Changed is raised only after all four properties hold the new values.
                ClearMeshes();
                FaceMesh = faceMesh;
                ColoredFaceMesh = coloredFaceMesh;
                EdgeMesh = edgeMesh;
                ColliderMesh = colliderMesh;
                Changed?.Invoke();
            }
        }
    }
}
