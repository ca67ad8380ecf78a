// Stand-in for the game engine (UnityEngine): GameObject with components, active state, name, tag, layer, Find and
// SendMessage/BroadcastMessage by reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad
    }

    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> s_All = new List<GameObject>();

        private readonly List<Component> m_Components = new List<Component>();
        private Transform m_Transform;
        private bool m_ActiveSelf = true;
        private string m_Tag = "Untagged";
        internal SceneData m_Scene;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Scene = SceneManager.SceneForNewObjects();
            lock (s_All)
            {
                s_All.Add(this);
            }
            var wantsRect = components != null && components.Any(t => t == typeof(RectTransform));
            m_Transform = wantsRect ? new RectTransform() : new Transform();
            AttachComponent(m_Transform);
            if (components != null)
            {
                foreach (var type in components)
                {
                    if (typeof(Transform).IsAssignableFrom(type)) continue;
                    AddComponent(type);
                }
            }
        }

        /// <summary>Moves a root object before another in the root order (null: to the end).</summary>
        internal static void MoveInCreationOrder(GameObject go, GameObject before)
        {
            lock (s_All)
            {
                s_All.Remove(go);
                var index = before == null ? -1 : s_All.IndexOf(before);
                if (index < 0) s_All.Add(go);
                else s_All.Insert(index, go);
            }
        }

        internal static List<GameObject> AllSnapshot()
        {
            lock (s_All)
            {
                return new List<GameObject>(s_All);
            }
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public Scene scene => new Scene(transform.root.gameObject.m_Scene);
        public ulong sceneCullingMask => 0UL;

        internal bool IsAsset => m_Transform != null && m_Transform.root.gameObject.m_Scene?.IsAsset == true;

        /// <summary>
        /// Any int is stored, unlike Unity, which only accepts layers 0 to 31 and logs an error for
        /// others.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => m_Tag;
            // Any non-empty string is stored as given, and null or empty becomes Untagged; Unity
            // throws when the tag is not defined in the project.
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        /// <summary>
        /// Plain string comparison: a tag that is not defined just gives false here, while Unity
        /// also reports that the tag is not defined.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                var parent = m_Transform?.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        [Obsolete("use activeSelf or activeInHierarchy")]
        public bool active
        {
            get => activeInHierarchy;
            set => SetActive(value);
        }

        public bool isStatic { get; set; }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            var wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            var isActive = activeInHierarchy;
            if (!wasActive && isActive) ActivateTree();
            else if (wasActive && !isActive) DeactivateTree();
        }

        [Obsolete("use SetActive")]
        public void SetActiveRecursively(bool state) => SetActive(state);

        internal void SetActiveSilently(bool value) => m_ActiveSelf = value;

        internal void ActivateIfActive()
        {
            if (activeInHierarchy) ActivateTree();
        }

        /// <summary>Awake/OnEnable for this object and its active children (the object just became active in the hierarchy).</summary>
        internal void ActivateTree()
        {
            if (EngineLoop.ActivationDeferred || IsAsset) return;
            foreach (var comp in m_Components.ToArray())
            {
                if (m_Destroyed || !activeInHierarchy) return;
                if (comp is Behaviour b && !b.m_Destroyed) b.OnGameObjectActivated();
            }
            foreach (var child in m_Transform.ChildrenSnapshot())
            {
                if (m_Destroyed || !activeInHierarchy) return;
                if (child.gameObject.activeSelf) child.gameObject.ActivateTree();
            }
        }

        /// <summary>OnDisable for this object and its children (the object is no longer active in the hierarchy).</summary>
        internal void DeactivateTree()
        {
            foreach (var comp in m_Components.ToArray())
            {
                if (comp is Behaviour b && !b.m_Destroyed) b.OnGameObjectDeactivated();
            }
            foreach (var child in m_Transform.ChildrenSnapshot())
            {
                if (child.gameObject.activeSelf) child.gameObject.DeactivateTree();
            }
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (activeInHierarchy) DeactivateTree();
            SendDestroyingTree();
            foreach (var child in m_Transform.ChildrenSnapshot())
            {
                child.gameObject.DestroyNow();
            }
            foreach (var comp in m_Components.ToArray())
            {
                comp.DestroyComponent(true);
            }
            m_Transform.DetachFromParentForDestroy();
            m_Destroyed = true;
            Unregister();
            lock (s_All)
            {
                s_All.Remove(this);
            }
        }

        private void SendDestroyingTree()
        {
            foreach (var comp in m_Components.ToArray()) comp.SendDestroying();
            foreach (var child in m_Transform.ChildrenSnapshot()) child.gameObject.SendDestroyingTree();
        }

        // ---- components ----

        internal List<Component> GetComponentsInternal() => m_Components;

        internal void AttachComponent(Component component)
        {
            component.m_GameObject = this;
            m_Components.Add(component);
        }

        internal void DetachComponent(Component component) => m_Components.Remove(component);

        internal void ReplaceTransform(Type transformType)
        {
            var old = m_Transform;
            var replacement = (Transform)Activator.CreateInstance(transformType, true);
            replacement.m_GameObject = this;
            replacement.TakeOver(old);
            var index = m_Components.IndexOf(old);
            m_Components[index] = replacement;
            m_Transform = replacement;
            old.m_Destroyed = true;
            old.Unregister();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null) throw new ArgumentNullException(nameof(componentType));
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_Transform)) return m_Transform;
                ReplaceTransform(componentType);
                return m_Transform;
            }
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType.FullName);
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null) AddComponent(t);
                }
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogWarning("The component " + componentType.Name + " can't be added because " + name + " already contains the same component.");
                return null;
            }
            var component = (Component)ObjectCloner.CreateInstance(componentType);
            AttachComponent(component);
            if (component is Behaviour b && activeInHierarchy && !EngineLoop.ActivationDeferred && !IsAsset) b.OnGameObjectActivated();
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (var c in m_Components)
            {
                if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && !o);
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public void GetComponents(Type type, List<Component> results)
        {
            results.Clear();
            results.AddRange(GetComponents(type));
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var own = GetComponent(type);
            if (own != null) return own;
            foreach (var child in m_Transform.ChildrenSnapshot())
            {
                var found = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (found != null) return found;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(typeof(T), includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(typeof(T), includeInactive, results);
        }

        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(type, includeInactive, list);
            return list.ToArray();
        }

        private void CollectInChildren<T>(Type type, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add((T)(object)c);
            }
            foreach (var child in m_Transform.ChildrenSnapshot())
            {
                child.gameObject.CollectInChildren(type, includeInactive, list);
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<T>();
            for (var t = m_Transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                list.AddRange(t.gameObject.GetComponents<T>());
            }
            return list.ToArray();
        }

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInParent<T>(includeInactive));
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            for (var t = m_Transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                list.AddRange(t.gameObject.GetComponents(type));
            }
            return list.ToArray();
        }

        // ---- messages ----

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!DeliverMessage(methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessageUpwards(string methodName) => SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, object value) => SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);

        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            var any = false;
            for (var t = m_Transform; t != null; t = t.parent)
            {
                any |= t.gameObject.DeliverMessage(methodName, value);
            }
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        private bool Broadcast(string methodName, object parameter)
        {
            if (!activeInHierarchy) return false;
            var any = DeliverMessage(methodName, parameter);
            foreach (var child in m_Transform.ChildrenSnapshot())
            {
                any |= child.gameObject.Broadcast(methodName, parameter);
            }
            return any;
        }

        internal bool DeliverMessage(string methodName, object value)
        {
            if (!activeInHierarchy) return false;
            var any = false;
            foreach (var comp in m_Components.ToArray())
            {
                if (comp.m_Destroyed) continue;
                if (comp is Behaviour b && !b.enabled && !(comp is MonoBehaviour)) continue;
                var method = ScriptMethods.FindMessage(comp.GetType(), methodName, value);
                if (method == null) continue;
                any = true;
                var args = method.GetParameters().Length == 0 ? null : new[] { value };
                try
                {
                    var result = method.Invoke(comp, args);
                    if (result is System.Collections.IEnumerator e && comp is MonoBehaviour mb) mb.StartCoroutine(e);
                }
                catch (TargetInvocationException ex)
                {
                    Debug.LogException(ex.InnerException ?? ex, comp);
                }
            }
            return any;
        }

        // ---- find ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains('/'))
            {
                var absolute = name.StartsWith("/");
                var path = name.TrimStart('/');
                var first = path.Split('/')[0];
                var rest = path.Length > first.Length ? path.Substring(first.Length + 1) : string.Empty;
                foreach (var go in AllSnapshot())
                {
                    if (go.m_Destroyed || go.IsAsset || go.transform.parent != null || go.name != first) continue;
                    var t = rest.Length == 0 ? go.transform : go.transform.Find(rest);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                if (absolute) return null;
                foreach (var go in AllSnapshot())
                {
                    if (go.m_Destroyed || go.IsAsset || !go.activeInHierarchy || go.name != first) continue;
                    var t = rest.Length == 0 ? go.transform : go.transform.Find(rest);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var go in AllSnapshot())
            {
                if (!go.m_Destroyed && go.activeInHierarchy && !go.IsAsset && go.name == name) return go;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws a
        /// UnityException.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
            => AllSnapshot().FirstOrDefault(g => !g.m_Destroyed && g.activeInHierarchy && !g.IsAsset && g.m_Tag == tag);

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws
        /// a UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
            => AllSnapshot().Where(g => !g.m_Destroyed && g.activeInHierarchy && !g.IsAsset && g.m_Tag == tag).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // With no PrimitiveFactory set, the primitive is a bare GameObject with only its
            // Transform, whereas Unity always gives it a mesh, a renderer and a collider.
            PrimitiveFactory?.Invoke(go, type);
            return go;
        }

        /// <summary>Set by the media part of the stand-in to add mesh, renderer and collider to primitives.</summary>
        internal static Action<GameObject, PrimitiveType> PrimitiveFactory;
    }
}
