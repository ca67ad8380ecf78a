// Stand-in for the game engine (UnityEngine): Object, the base of every engine object, with the engine's null semantics
// (a destroyed object compares equal to null and converts to false), Instantiate, Destroy and FindObject(s)OfType.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum FindObjectsInactive
    {
        Exclude,
        Include
    }

    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    public class Object
    {
        private static readonly HashSet<Object> s_Live = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        private static readonly object s_Lock = new object();
        private static int s_NextInstanceId;

        /// <summary>Changes each time an object is made or unregistered, so lists of live objects can be kept until then.</summary>
        internal static int LiveVersion;

        private int m_InstanceID;
        private string m_Name = string.Empty;
        internal bool m_Destroyed;
        internal bool m_DestroyPending;

        public Object()
        {
            lock (s_Lock)
            {
                // IDs here count up from 1 for every object in order of creation, whereas Unity
                // gives objects made at run time negative instance IDs, so the sign of an ID tells
                // nothing about an object in this stub.
                m_InstanceID = ++s_NextInstanceId;
                s_Live.Add(this);
                LiveVersion++;
            }
        }

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value ?? string.Empty;

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        public override int GetHashCode() => m_InstanceID;

        public override bool Equals(object other)
        {
            if (other == null) return !IsAlive(this);
            return ReferenceEquals(this, other);
        }

        public override string ToString() => IsAlive(this) ? name + " (" + GetType().FullName + ")" : "null";

        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            var xNull = ReferenceEquals(x, null) || x.m_Destroyed;
            var yNull = ReferenceEquals(y, null) || y.m_Destroyed;
            if (xNull && yNull) return true;
            if (xNull || yNull) return false;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => IsAlive(exists);

        internal static List<Object> LiveSnapshot()
        {
            lock (s_Lock)
            {
                return s_Live.OrderBy(o => o.m_InstanceID).ToList();
            }
        }

        internal void Unregister()
        {
            lock (s_Lock)
            {
                s_Live.Remove(this);
                LiveVersion++;
            }
        }

        /// <summary>Destroys this object now. GameObject and Component override it to run OnDisable/OnDestroy.</summary>
        internal virtual void DestroyNow()
        {
            if (m_Destroyed) return;
            m_Destroyed = true;
            Unregister();
        }

        // ---- Destroy ----

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // allowDestroyingAssets is ignored here, so an asset is destroyed like any scene
            // object; Unity refuses to destroy an asset unless the flag is true and logs an error
            // instead.
            if (!IsAlive(obj)) return;
            obj.DestroyNow();
        }

        public static void DestroyObject(Object obj) => Destroy(obj);
        public static void DestroyObject(Object obj, float t) => Destroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            if (!IsAlive(target)) return;
            GameObject go = target as GameObject;
            if (go == null && target is Component c) go = c.gameObject;
            if (go == null) return;
            // The root of the hierarchy is moved even when target sits on a child object; Unity
            // only warns that DontDestroyOnLoad works for root GameObjects and leaves such a child
            // in its scene.
            var root = go.transform.root.gameObject;
            SceneManagement.SceneManager.MoveToDontDestroyOnLoad(root);
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => FindObjectsOfType(type, includeInactive).FirstOrDefault();

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => FindObjectOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => FindObjectOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
        public static Object FindFirstObjectByType(Type type) => FindObjectOfType(type);
        public static Object FindAnyObjectByType(Type type) => FindObjectOfType(type);

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        /// <summary>
        /// The sort mode is ignored. Results always come in ascending instance ID because
        /// LiveSnapshot sorts by it. This meets Unity's InstanceID mode, whereas Unity's None
        /// promises no order.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>();
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => FindObjectsOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) => FindObjectsOfType(type);

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var result = new List<Object>();
            foreach (var o in LiveSnapshot())
            {
                if (o.m_Destroyed || !type.IsInstanceOfType(o)) continue;
                if (!includeInactive)
                {
                    if (o is GameObject go && !go.activeInHierarchy) continue;
                    if (o is Component c && (c.gameObject == null || !c.gameObject.activeInHierarchy)) continue;
                }
                if (o is GameObject g && g.IsAsset) continue;
                if (o is Component cc && cc.gameObject != null && cc.gameObject.IsAsset) continue;
                result.Add(o);
            }
            return result.ToArray();
        }

        internal static Object[] FindObjectsOfTypeAll(Type type)
            => LiveSnapshot().Where(o => !o.m_Destroyed && type.IsInstanceOfType(o)).ToArray();

        // ---- Instantiate ----

        public static Object Instantiate(Object original) => CloneRoot(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => CloneRoot(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => CloneRoot(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => CloneRoot(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => CloneRoot(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)CloneRoot(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)CloneRoot(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)CloneRoot(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)CloneRoot(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)CloneRoot(original, parent, true, position, rotation);

        private static Object CloneRoot(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject;
            if (sourceGo == null && original is Component comp) sourceGo = comp.gameObject;
            if (sourceGo == null)
            {
                var copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject cloneGo;
            EngineLoop.BeginDeferActivation();
            try
            {
                cloneGo = ObjectCloner.CloneTree(sourceGo, map);
                cloneGo.name = sourceGo.name + "(Clone)";
                ObjectCloner.CopyFields(map);
                var t = cloneGo.transform;
                if (parent != null)
                {
                    t.SetParent(parent, false);
                    if (worldPositionStays && position == null)
                    {
                        t.position = sourceGo.transform.position;
                        t.rotation = sourceGo.transform.rotation;
                    }
                }
                if (position != null) t.position = position.Value;
                if (rotation != null) t.rotation = rotation.Value;
            }
            finally
            {
                EngineLoop.EndDeferActivation();
            }
            cloneGo.ActivateIfActive();
            return original is GameObject ? cloneGo : map[original];
        }

        /// <summary>Copy of a plain (non-GameObject) object for Instantiate: a member-wise copy that is a new live object.</summary>
        internal virtual Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.RegisterAsNew();
            ObjectCloner.CopyFieldsDeep(this, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [this] = copy });
            return copy;
        }

        internal void RegisterAsNew()
        {
            lock (s_Lock)
            {
                m_InstanceID = ++s_NextInstanceId;
                m_Destroyed = false;
                m_DestroyPending = false;
                s_Live.Add(this);
                LiveVersion++;
            }
        }
    }
}
