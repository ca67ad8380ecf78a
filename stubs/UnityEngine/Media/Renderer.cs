// Stand-in for the game engine (UnityEngine): renderers, mesh filters and scene lighting components.
// They keep their settings and compute bounds; nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _sharedMaterials = new Material[0];

        // Which slots hold this renderer's own copy; a copied renderer owns none of them.
        [NonSerialized]
        private bool[] _instanced = new bool[0];
        private MaterialPropertyBlock _propertyBlock;

        public bool enabled { get; set; } = true;

        /// <summary>
        /// Here visibility means only that the renderer is enabled and its object is active in the
        /// hierarchy. In Unity, isVisible is true only while some camera actually renders the
        /// object.
        /// </summary>
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

        public Transform probeAnchor { get; set; }

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        /// <summary>
        /// This stub keeps the sorting layer name and ID apart, so setting one leaves the other
        /// unchanged. In Unity they name the same layer and stay in step.
        /// </summary>
        public string sortingLayerName { get; set; } = "Default";

        public uint renderingLayerMask { get; set; } = 1;

        public bool allowOcclusionWhenDynamic { get; set; } = true;

        public bool forceRenderingOff { get; set; }

        public int lightmapIndex { get; set; } = -1;

        public Material sharedMaterial
        {
            get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
            set
            {
                var materials = _sharedMaterials.Length == 0 ? new Material[1] : (Material[])_sharedMaterials.Clone();
                var instanced = new bool[materials.Length];
                Array.Copy(_instanced, instanced, Math.Min(_instanced.Length, instanced.Length));
                materials[0] = value;
                instanced[0] = false;
                _sharedMaterials = materials;
                _instanced = instanced;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])_sharedMaterials.Clone(); }
            set
            {
                _sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone();
                _instanced = new bool[_sharedMaterials.Length];
            }
        }

        // The first access gives the renderer its own copy of the shared material, as the engine does.
        public Material material
        {
            get
            {
                if (_sharedMaterials.Length == 0)
                {
                    return null;
                }
                Instance(0);
                return _sharedMaterials[0];
            }
            set
            {
                sharedMaterial = value;
                var instanced = new bool[_sharedMaterials.Length];
                Array.Copy(_instanced, instanced, Math.Min(_instanced.Length, instanced.Length));
                instanced[0] = true;
                _instanced = instanced;
            }
        }

        public Material[] materials
        {
            get
            {
                for (var i = 0; i < _sharedMaterials.Length; i++)
                {
                    Instance(i);
                }
                return (Material[])_sharedMaterials.Clone();
            }
            set
            {
                sharedMaterials = value;
                var instanced = new bool[_sharedMaterials.Length];
                for (var i = 0; i < instanced.Length; i++)
                {
                    instanced[i] = true;
                }
                _instanced = instanced;
            }
        }

        private void Instance(int i)
        {
            if (_instanced.Length != _sharedMaterials.Length)
            {
                var resized = new bool[_sharedMaterials.Length];
                Array.Copy(_instanced, resized, Math.Min(_instanced.Length, resized.Length));
                _instanced = resized;
            }
            if (_instanced[i] || _sharedMaterials[i] == null)
            {
                return;
            }
            var copy = new Material(_sharedMaterials[i]);
            copy.name = _sharedMaterials[i].name + " (Instance)";
            var materials = (Material[])_sharedMaterials.Clone();
            var instanced = (bool[])_instanced.Clone();
            materials[i] = copy;
            instanced[i] = true;
            _sharedMaterials = materials;
            _instanced = instanced;
        }

        public virtual Bounds localBounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : default;
            }
            // The assigned value is dropped here, so reads keep coming from the mesh filter. Unity
            // keeps a set value as an override of the computed bounds.
            set { }
        }

        // World-space box around the local bounds under the object's transform.
        public Bounds bounds
        {
            get { return MediaGeometry.TransformBounds(transform.localToWorldMatrix, localBounds); }
            set { }
        }

        public bool HasPropertyBlock()
        {
            return _propertyBlock != null && !_propertyBlock.isEmpty;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                _propertyBlock = null;
                return;
            }
            _propertyBlock = new MaterialPropertyBlock();
            _propertyBlock.CopyFrom(properties);
        }

        /// <summary>
        /// The material index is ignored here, so one block serves every material slot, and the
        /// matching getter below does the same. Unity keeps a separate block for each index.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            SetPropertyBlock(properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (_propertyBlock != null)
            {
                dest.CopyFrom(_propertyBlock);
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex)
        {
            GetPropertyBlock(dest);
        }

        public void GetMaterials(System.Collections.Generic.List<Material> m)
        {
            m.Clear();
            m.AddRange(materials);
        }

        public void GetSharedMaterials(System.Collections.Generic.List<Material> m)
        {
            m.Clear();
            m.AddRange(_sharedMaterials);
        }
    }

    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }

        public int subMeshStartIndex => 0;
    }

    public sealed class MeshFilter : Component
    {
        private Mesh _mesh;

        // Whether the mesh is this filter's own copy; a copied filter owns none.
        [NonSerialized]
        private bool _instanced;

        public Mesh sharedMesh
        {
            get { return _mesh; }
            set
            {
                _mesh = value;
                _instanced = false;
            }
        }

        // The first access gives the filter its own copy of the shared mesh, as the engine does.
        public Mesh mesh
        {
            get
            {
                if (_mesh == null)
                {
                    _mesh = new Mesh();
                    _instanced = true;
                }
                else if (!_instanced)
                {
                    var copy = new Mesh();
                    copy.CopyFrom(_mesh);
                    copy.name = _mesh.name + " Instance";
                    _mesh = copy;
                    _instanced = true;
                }
                return _mesh;
            }
            set
            {
                _mesh = value;
                _instanced = true;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        public Transform[] bones { get; set; } = new Transform[0];

        public Transform rootBone { get; set; }

        public bool updateWhenOffscreen { get; set; }

        public override Bounds localBounds
        {
            get { return sharedMesh != null ? sharedMesh.bounds : default; }
            set { }
        }

        /// <summary>
        /// Copies the unposed shared mesh, and leaves the target untouched when there is no shared
        /// mesh. Unity's BakeMesh writes the mesh as its bones currently deform it.
        /// </summary>
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh != null)
            {
                mesh.CopyFrom(sharedMesh);
            }
        }
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3,
        Rectangle = 3,
        Disc = 4,
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2,
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;

        public float spotAngle { get; set; } = 30f;

        public float innerSpotAngle { get; set; } = 21.8f;

        public LightShadows shadows { get; set; }

        public float shadowStrength { get; set; } = 1f;

        public float shadowBias { get; set; } = 0.05f;

        public float shadowNormalBias { get; set; } = 0.4f;

        public int cullingMask { get; set; } = -1;

        public float bounceIntensity { get; set; } = 1f;

        public float colorTemperature { get; set; } = 6570f;

        public bool useColorTemperature { get; set; }

        public Texture cookie { get; set; }

        public LightRenderMode renderMode { get; set; }
    }

    public enum LightRenderMode
    {
        Auto = 0,
        ForcePixel = 1,
        ForceVertex = 2,
    }

    public enum ReflectionProbeMode
    {
        Baked = 0,
        Realtime = 1,
        Custom = 2,
    }

    public sealed class ReflectionProbe : Behaviour
    {
        private int _renderId;

        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);

        public Vector3 center { get; set; }

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public float intensity { get; set; } = 1f;

        public int resolution { get; set; } = 128;

        public bool boxProjection { get; set; }

        public int importance { get; set; } = 1;

        public ReflectionProbeMode mode { get; set; }

        public Texture customBakedTexture { get; set; }

        public Texture texture => customBakedTexture;

        public Bounds bounds => new Bounds(transform.position + center, size);

        // Rendering is done at once (nothing is drawn); the id tells the caller which request it was.
        public int RenderProbe()
        {
            return RenderProbe(null);
        }

        public int RenderProbe(RenderTexture targetTexture)
        {
            return ++_renderId;
        }

        /// <summary>
        /// Any id up to the latest request reports finished, including zero and negative ids. In
        /// Unity a probe render can take several frames.
        /// </summary>
        public bool IsFinishedRendering(int renderId)
        {
            return renderId <= _renderId;
        }
    }

    public struct LOD
    {
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
            fadeTransitionWidth = 0f;
        }

        public float screenRelativeTransitionHeight;

        public float fadeTransitionWidth;

        public Renderer[] renderers;
    }

    public class LODGroup : Component
    {
        private LOD[] _lods = new LOD[0];

        public bool enabled { get; set; } = true;

        public Vector3 localReferencePoint { get; set; }

        public float size { get; set; } = 1f;

        public int lodCount => _lods.Length;

        public bool animateCrossFading { get; set; }

        public LOD[] GetLODs()
        {
            return (LOD[])_lods.Clone();
        }

        public void SetLODs(LOD[] lods)
        {
            _lods = lods == null ? new LOD[0] : (LOD[])lods.Clone();
        }

        public void RecalculateBounds()
        {
        }

        /// <summary>
        /// Empty here, so no LOD level is forced. In Unity this pins the group to the given level.
        /// </summary>
        public void ForceLOD(int index)
        {
        }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);

        public static float ambientIntensity { get; set; } = 1f;

        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;

        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);

        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);

        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);

        public static Material skybox { get; set; }

        public static bool fog { get; set; }

        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);

        public static float fogDensity { get; set; } = 0.01f;

        public static float reflectionIntensity { get; set; } = 1f;

        public static Light sun { get; set; }
    }
}
