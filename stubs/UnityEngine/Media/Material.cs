// Stand-in for the game engine (UnityEngine): shaders, materials and property blocks. Materials keep
// their property values; no shader runs.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        private static readonly HashSet<string> s_globalKeywords = new HashSet<string>();
        internal static readonly PropertyStore Globals = new PropertyStore();

        private Shader()
        {
        }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public int maximumLOD { get; set; } = int.MaxValue;

        /// <summary>
        /// Always true here, whereas Unity reports false for a shader that cannot run on the
        /// current hardware or platform.
        /// </summary>
        public bool isSupported => true;

        public int renderQueue { get; internal set; } = 2000;

        public LocalKeywordSpace keywordSpace => new LocalKeywordSpace(this);

        // Shaders are known by name; a name asked for the first time gives a new shader of that name.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // Any name other than null or empty gets a shader here. Its queue is 3000 when the
            // name contains "Transparent" and 2000 otherwise. Unity instead returns null when no
            // shader of that name exists, and it takes the queue from the shader's own tags.
            if (!s_shaders.TryGetValue(name, out var shader) || shader == null)
            {
                shader = new Shader { name = name };
                if (name.Contains("Transparent"))
                {
                    shader.renderQueue = 3000;
                }
                s_shaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name ?? string.Empty, out var id))
                {
                    id = s_ids.Count + 1;
                    s_ids[name ?? string.Empty] = id;
                }
                return id;
            }
        }

        public static void EnableKeyword(string keyword)
        {
            s_globalKeywords.Add(keyword);
        }

        public static void DisableKeyword(string keyword)
        {
            s_globalKeywords.Remove(keyword);
        }

        public static bool IsKeywordEnabled(string keyword)
        {
            return s_globalKeywords.Contains(keyword);
        }

        public static void SetGlobalFloat(string name, float value) { Globals.Set(PropertyToID(name), value); }
        public static void SetGlobalFloat(int nameID, float value) { Globals.Set(nameID, value); }
        public static void SetGlobalInt(string name, int value) { Globals.Set(PropertyToID(name), (float)value); }
        public static void SetGlobalInt(int nameID, int value) { Globals.Set(nameID, (float)value); }
        public static void SetGlobalColor(string name, Color value) { Globals.Set(PropertyToID(name), value); }
        public static void SetGlobalColor(int nameID, Color value) { Globals.Set(nameID, value); }
        public static void SetGlobalVector(string name, Vector4 value) { Globals.Set(PropertyToID(name), value); }
        public static void SetGlobalVector(int nameID, Vector4 value) { Globals.Set(nameID, value); }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { Globals.Set(PropertyToID(name), value); }
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) { Globals.Set(nameID, value); }
        public static void SetGlobalTexture(string name, Texture value) { Globals.Set(PropertyToID(name), value); }
        public static void SetGlobalTexture(int nameID, Texture value) { Globals.Set(nameID, value); }
        public static float GetGlobalFloat(string name) { return Globals.Get<float>(PropertyToID(name)); }
        public static float GetGlobalFloat(int nameID) { return Globals.Get<float>(nameID); }
        public static Color GetGlobalColor(string name) { return Globals.Get<Color>(PropertyToID(name)); }
        public static Color GetGlobalColor(int nameID) { return Globals.Get<Color>(nameID); }
        public static Vector4 GetGlobalVector(string name) { return Globals.Get<Vector4>(PropertyToID(name)); }
        public static Vector4 GetGlobalVector(int nameID) { return Globals.Get<Vector4>(nameID); }
        public static Texture GetGlobalTexture(string name) { return Globals.Get<Texture>(PropertyToID(name)); }
        public static Texture GetGlobalTexture(int nameID) { return Globals.Get<Texture>(nameID); }
    }

    // Property values by id, shared by materials, property blocks and the shader globals.
    internal sealed class PropertyStore
    {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        public int Count => _values.Count;

        public void Set(int id, object value)
        {
            _values[id] = value;
        }

        public bool Has(int id)
        {
            return _values.ContainsKey(id);
        }

        public T Get<T>(int id)
        {
            if (_values.TryGetValue(id, out var value))
            {
                if (value is T t)
                {
                    return t;
                }
                if (typeof(T) == typeof(int) && value is float f)
                {
                    return (T)(object)(int)f;
                }
                if (typeof(T) == typeof(Vector4) && value is Color c)
                {
                    return (T)(object)new Vector4(c.r, c.g, c.b, c.a);
                }
                if (typeof(T) == typeof(Color) && value is Vector4 v)
                {
                    return (T)(object)new Color(v.x, v.y, v.z, v.w);
                }
            }
            return default;
        }

        public void Clear()
        {
            _values.Clear();
        }

        public void CopyFrom(PropertyStore other)
        {
            _values.Clear();
            foreach (var kv in other._values)
            {
                _values[kv.Key] = kv.Value;
            }
        }

        public IEnumerable<int> Ids => _values.Keys;
    }

    public class Material : Object
    {
        private static readonly int s_colorId = Shader.PropertyToID("_Color");
        private static readonly int s_mainTexId = Shader.PropertyToID("_MainTex");
        private static readonly int s_mainTexStId = Shader.PropertyToID("_MainTex_ST");

        private PropertyStore _properties = new PropertyStore();
        private HashSet<string> _keywords = new HashSet<string>();
        private Dictionary<string, string> _tags = new Dictionary<string, string>();
        private Dictionary<string, bool> _passes = new Dictionary<string, bool>();
        private int _renderQueue = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
            // The main colour starts white, as the shaders' defaults give it.
            _properties.Set(s_colorId, new Color(1f, 1f, 1f, 1f));
        }

        public Material(Material source)
        {
            if (source == null)
            {
                return;
            }
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
            _renderQueue = source._renderQueue;
            enableInstancing = source.enableInstancing;
        }

        public Shader shader { get; set; }

        // Instantiate gives the copy its own property values.
        internal override Object CloneObject()
        {
            var copy = (Material)base.CloneObject();
            copy._properties = new PropertyStore();
            copy._properties.CopyFrom(_properties);
            copy._keywords = new HashSet<string>(_keywords);
            copy._tags = new Dictionary<string, string>(_tags);
            copy._passes = new Dictionary<string, bool>(_passes);
            return copy;
        }

        public Color color
        {
            get { return GetColor(s_colorId); }
            set { SetColor(s_colorId, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(s_mainTexId); }
            set { SetTexture(s_mainTexId, value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset(s_mainTexId); }
            set { SetTextureOffset(s_mainTexId, value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale(s_mainTexId); }
            set { SetTextureScale(s_mainTexId, value); }
        }

        // -1 means "the shader's queue", as in the engine.
        public int renderQueue
        {
            get { return _renderQueue >= 0 ? _renderQueue : (shader != null ? shader.renderQueue : 2000); }
            set { _renderQueue = value; }
        }

        public bool enableInstancing { get; set; }

        public bool doubleSidedGI { get; set; }

        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;

        /// <summary>
        /// Fixed at 1 here, whereas Unity gives the number of passes in the shader's active
        /// subshader.
        /// </summary>
        public int passCount => 1;

        public string[] shaderKeywords
        {
            get
            {
                var result = new string[_keywords.Count];
                _keywords.CopyTo(result);
                return result;
            }
            set
            {
                _keywords.Clear();
                if (value != null)
                {
                    foreach (var k in value)
                    {
                        _keywords.Add(k);
                    }
                }
            }
        }

        public void EnableKeyword(string keyword)
        {
            _keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            _keywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return _keywords.Contains(keyword);
        }

        public void SetKeyword(in LocalKeyword keyword, bool value)
        {
            if (!keyword.isValid)
            {
                return;
            }
            if (value)
            {
                _keywords.Add(keyword.name);
            }
            else
            {
                _keywords.Remove(keyword.name);
            }
        }

        public void EnableKeyword(in LocalKeyword keyword)
        {
            SetKeyword(keyword, true);
        }

        public void DisableKeyword(in LocalKeyword keyword)
        {
            SetKeyword(keyword, false);
        }

        public bool IsKeywordEnabled(in LocalKeyword keyword)
        {
            return keyword.isValid && _keywords.Contains(keyword.name);
        }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        /// <summary>
        /// True here only for ids that hold a value, such as _Color from the constructor or
        /// anything set later. Unity instead asks whether the material's shader declares the
        /// property, whether or not a value was set.
        /// </summary>
        public bool HasProperty(int nameID) { return _properties.Has(nameID); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { _properties.Set(nameID, value); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return _properties.Get<Color>(nameID); }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { _properties.Set(nameID, value); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return _properties.Get<float>(nameID); }

        public void SetInt(string name, int value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public void SetInteger(string name, int value) { SetInt(name, value); }
        public void SetInteger(int nameID, int value) { SetInt(nameID, value); }
        public int GetInteger(string name) { return GetInt(name); }
        public int GetInteger(int nameID) { return GetInt(nameID); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { _properties.Set(nameID, value); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return _properties.Get<Vector4>(nameID); }

        public void SetMatrix(string name, Matrix4x4 value) { SetMatrix(Shader.PropertyToID(name), value); }
        public void SetMatrix(int nameID, Matrix4x4 value) { _properties.Set(nameID, value); }
        public Matrix4x4 GetMatrix(string name) { return GetMatrix(Shader.PropertyToID(name)); }
        public Matrix4x4 GetMatrix(int nameID) { return _properties.Get<Matrix4x4>(nameID); }

        public void SetFloatArray(string name, float[] values) { _properties.Set(Shader.PropertyToID(name), values); }
        public void SetFloatArray(int nameID, float[] values) { _properties.Set(nameID, values); }
        public void SetVectorArray(string name, Vector4[] values) { _properties.Set(Shader.PropertyToID(name), values); }
        public void SetVectorArray(int nameID, Vector4[] values) { _properties.Set(nameID, values); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { _properties.Set(nameID, value); }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return _properties.Get<Texture>(nameID); }
        /// <summary>
        /// True here only when a non-null texture is stored under the name. Unity asks whether the
        /// shader declares a texture property of that name, even one left empty.
        /// </summary>
        public bool HasTexture(string name) { return GetTexture(name) != null; }

        public void SetTextureOffset(string name, Vector2 value) { SetTextureOffset(Shader.PropertyToID(name), value); }
        public void SetTextureScale(string name, Vector2 value) { SetTextureScale(Shader.PropertyToID(name), value); }
        public Vector2 GetTextureOffset(string name) { return GetTextureOffset(Shader.PropertyToID(name)); }
        public Vector2 GetTextureScale(string name) { return GetTextureScale(Shader.PropertyToID(name)); }

        // Scale and offset of a texture live in its "_ST" vector (x, y scale; z, w offset).
        public void SetTextureOffset(int nameID, Vector2 value)
        {
            var st = TextureST(nameID);
            _properties.Set(STId(nameID), new Vector4(st.x, st.y, value.x, value.y));
        }

        public void SetTextureScale(int nameID, Vector2 value)
        {
            var st = TextureST(nameID);
            _properties.Set(STId(nameID), new Vector4(value.x, value.y, st.z, st.w));
        }

        public Vector2 GetTextureOffset(int nameID)
        {
            var st = TextureST(nameID);
            return new Vector2(st.z, st.w);
        }

        public Vector2 GetTextureScale(int nameID)
        {
            var st = TextureST(nameID);
            return new Vector2(st.x, st.y);
        }

        private static readonly Dictionary<int, int> s_stIds = new Dictionary<int, int>();

        private static int STId(int nameID)
        {
            if (nameID == s_mainTexId)
            {
                return s_mainTexStId;
            }
            lock (s_stIds)
            {
                if (!s_stIds.TryGetValue(nameID, out var id))
                {
                    id = Shader.PropertyToID("__ST" + nameID);
                    s_stIds[nameID] = id;
                }
                return id;
            }
        }

        private Vector4 TextureST(int nameID)
        {
            var id = STId(nameID);
            return _properties.Has(id) ? _properties.Get<Vector4>(id) : new Vector4(1f, 1f, 0f, 0f);
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null)
            {
                return;
            }
            _properties.CopyFrom(mat._properties);
            _keywords.Clear();
            foreach (var k in mat._keywords)
            {
                _keywords.Add(k);
            }
        }

        public void SetOverrideTag(string tag, string val)
        {
            _tags[tag] = val;
        }

        public string GetTag(string tag, bool searchFallbacks)
        {
            return GetTag(tag, searchFallbacks, string.Empty);
        }

        /// <summary>
        /// Looks only at tags set through SetOverrideTag and ignores searchFallbacks. Unity also
        /// reads the tags of the shader's own subshader and, when asked, those of its fallback
        /// shaders.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue)
        {
            return _tags.TryGetValue(tag, out var v) ? v : defaultValue;
        }

        public void SetShaderPassEnabled(string passName, bool enabled)
        {
            _passes[passName] = enabled;
        }

        public bool GetShaderPassEnabled(string passName)
        {
            return !_passes.TryGetValue(passName, out var e) || e;
        }

        /// <summary>
        /// Only checks the index against passCount and sets up nothing. Unity activates that pass
        /// for immediate drawing.
        /// </summary>
        public bool SetPass(int pass)
        {
            return pass >= 0 && pass < passCount;
        }

        /// <summary>
        /// Blends only the main colour here, whereas Unity's Lerp interpolates every colour and
        /// float property between the two materials.
        /// </summary>
        public void Lerp(Material start, Material end, float t)
        {
            color = Texture.LerpColor(start.color, end.color, t);
        }
    }

    [System.Flags]
    public enum MaterialGlobalIlluminationFlags
    {
        None = 0,
        RealtimeEmissive = 1,
        BakedEmissive = 2,
        EmissiveIsBlack = 4,
        AnyEmissive = 3,
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly PropertyStore _properties = new PropertyStore();

        public bool isEmpty => _properties.Count == 0;

        public void Clear()
        {
            _properties.Clear();
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            _properties.CopyFrom(other._properties);
        }

        public bool HasProperty(string name) { return _properties.Has(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return _properties.Has(nameID); }
        public void SetColor(string name, Color value) { _properties.Set(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { _properties.Set(nameID, value); }
        public Color GetColor(string name) { return _properties.Get<Color>(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return _properties.Get<Color>(nameID); }
        public void SetFloat(string name, float value) { _properties.Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { _properties.Set(nameID, value); }
        public float GetFloat(string name) { return _properties.Get<float>(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return _properties.Get<float>(nameID); }
        public void SetInt(string name, int value) { _properties.Set(Shader.PropertyToID(name), (float)value); }
        public void SetInt(int nameID, int value) { _properties.Set(nameID, (float)value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public void SetVector(string name, Vector4 value) { _properties.Set(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { _properties.Set(nameID, value); }
        public Vector4 GetVector(string name) { return _properties.Get<Vector4>(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return _properties.Get<Vector4>(nameID); }
        public void SetMatrix(string name, Matrix4x4 value) { _properties.Set(Shader.PropertyToID(name), value); }
        public void SetMatrix(int nameID, Matrix4x4 value) { _properties.Set(nameID, value); }
        public Matrix4x4 GetMatrix(string name) { return _properties.Get<Matrix4x4>(Shader.PropertyToID(name)); }
        public Matrix4x4 GetMatrix(int nameID) { return _properties.Get<Matrix4x4>(nameID); }
        public void SetTexture(string name, Texture value) { _properties.Set(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { _properties.Set(nameID, value); }
        public Texture GetTexture(string name) { return _properties.Get<Texture>(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return _properties.Get<Texture>(nameID); }
    }
}
