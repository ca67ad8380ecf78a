// Stand-in for the game engine (UnityEngine.SceneManagement): scenes given as code. start/ registers, per build index,
// the code that creates a scene's objects; LoadScene runs it (at the next frame, as the engine does) after destroying the
// previous scene's objects (except those marked DontDestroyOnLoad).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public enum LocalPhysicsMode
    {
        None,
        Physics2D,
        Physics3D
    }

    public enum UnloadSceneOptions
    {
        None,
        UnloadAllEmbeddedSceneObjects
    }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;

        public LoadSceneParameters(LoadSceneMode mode)
        {
            loadSceneMode = mode;
            localPhysicsMode = LocalPhysicsMode.None;
        }

        public LoadSceneParameters(LoadSceneMode mode, LocalPhysicsMode physicsMode)
        {
            loadSceneMode = mode;
            localPhysicsMode = physicsMode;
        }
    }

    internal sealed class SceneData
    {
        public int Handle;
        public string Name;
        public string Path;
        public int BuildIndex;
        public bool IsLoaded;
        public bool IsAsset;
    }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        private readonly int m_Handle;

        internal Scene(SceneData data)
        {
            m_Handle = data?.Handle ?? 0;
        }

        internal SceneData Data => SceneManager.DataOf(m_Handle);

        public int handle => m_Handle;
        public string name
        {
            get => Data?.Name;
            set
            {
                // Renames any scene here; the engine refuses to rename a scene saved as a file,
                // whose name comes from its file name.
                if (Data != null) Data.Name = value;
            }
        }

        public string path => Data?.Path;
        public int buildIndex => Data?.BuildIndex ?? -1;
        public bool isLoaded => Data?.IsLoaded ?? false;
        /// <summary>
        /// Always false here; in the editor the engine reports whether the scene has unsaved
        /// changes.
        /// </summary>
        public bool isDirty => false;
        /// <summary>
        /// Kept only in this struct copy, so a value set here is not seen through another Scene
        /// with the same handle; the engine stores it per scene.
        /// </summary>
        public bool isSubScene { get; set; }
        public int rootCount => Data == null ? 0 : SceneManager.RootsOf(Data).Count;

        public bool IsValid() => Data != null;

        public GameObject[] GetRootGameObjects() => Data == null ? new GameObject[0] : SceneManager.RootsOf(Data).ToArray();

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            if (Data != null) rootGameObjects.AddRange(SceneManager.RootsOf(Data));
        }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        private sealed class Registration
        {
            public int BuildIndex;
            public string Name;
            public Action Build;
        }

        private sealed class PendingLoad
        {
            public Registration Scene;
            public LoadSceneMode Mode;
            public AsyncOperation Operation;
        }

        private static readonly SortedDictionary<int, Registration> s_Registered = new SortedDictionary<int, Registration>();
        private static readonly List<SceneData> s_Loaded = new List<SceneData>();
        private static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        private static SceneData s_Active;
        private static SceneData s_DontDestroy;
        private static SceneData s_Building;
        private static SceneData s_Assets;
        private static int s_NextHandle;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount => s_Loaded.Count;
        public static int loadedSceneCount => s_Loaded.Count(s => s.IsLoaded);
        public static int sceneCountInBuildSettings => s_Registered.Count == 0 ? 0 : s_Registered.Keys.Max() + 1;

        internal static void Register(int buildIndex, string name, Action build)
        {
            s_Registered[buildIndex] = new Registration { BuildIndex = buildIndex, Name = name ?? ("Scene" + buildIndex), Build = build };
        }

        internal static void Clear()
        {
            s_Registered.Clear();
            s_Loaded.Clear();
            s_Pending.Clear();
            s_Active = null;
            s_DontDestroy = null;
            s_Building = null;
            s_Assets = null;
        }

        internal static SceneData DataOf(int handle)
        {
            if (handle == 0) return null;
            if (s_DontDestroy != null && s_DontDestroy.Handle == handle) return s_DontDestroy;
            if (s_Assets != null && s_Assets.Handle == handle) return s_Assets;
            return s_Loaded.FirstOrDefault(s => s.Handle == handle);
        }

        /// <summary>The scene a new GameObject goes into: the one being built, else the active one (created if none).</summary>
        internal static SceneData SceneForNewObjects()
        {
            if (s_Building != null) return s_Building;
            if (s_Active == null)
            {
                s_Active = NewScene("Untitled", -1);
                s_Active.IsLoaded = true;
                s_Loaded.Add(s_Active);
            }
            return s_Active;
        }

        private static SceneData NewScene(string name, int buildIndex)
            => new SceneData { Handle = ++s_NextHandle, Name = name, BuildIndex = buildIndex, Path = "Assets/Scenes/" + name + ".unity" };

        internal static List<GameObject> RootsOf(SceneData scene)
            => GameObject.AllSnapshot().Where(g => !g.m_Destroyed && g.transform.parent == null && g.m_Scene == scene).ToList();

        internal static void SetRootSiblingIndex(GameObject go, int index)
        {
            var roots = RootsOf(go.transform.root.gameObject.m_Scene);
            roots.Remove(go);
            index = Mathf.Clamp(index, 0, roots.Count);
            GameObject.MoveInCreationOrder(go, index < roots.Count ? roots[index] : null);
        }

        /// <summary>Builds an object tree that belongs to no scene (a prefab): no script runs on it.</summary>
        internal static GameObject BuildAsset(string name, System.Action<GameObject> build)
        {
            if (s_Assets == null) s_Assets = new SceneData { Handle = ++s_NextHandle, Name = "Assets", BuildIndex = -1, Path = string.Empty, IsAsset = true };
            var previousBuilding = s_Building;
            s_Building = s_Assets;
            EngineLoop.BeginDeferActivation();
            try
            {
                var root = new GameObject(name);
                build?.Invoke(root);
                return root;
            }
            finally
            {
                EngineLoop.EndDeferActivation();
                s_Building = previousBuilding;
            }
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (s_DontDestroy == null)
            {
                s_DontDestroy = NewScene("DontDestroyOnLoad", -1);
                s_DontDestroy.IsLoaded = true;
                s_DontDestroy.Path = string.Empty;
            }
            root.m_Scene = s_DontDestroy;
        }

        public static Scene GetActiveScene() => new Scene(SceneForNewObjects());

        public static bool SetActiveScene(Scene scene)
        {
            var data = scene.Data;
            if (data == null || !data.IsLoaded || data == s_DontDestroy) return false;
            var old = s_Active;
            s_Active = data;
            if (old != data) activeSceneChanged?.Invoke(new Scene(old), scene);
            return true;
        }

        public static Scene GetSceneAt(int index) => new Scene(s_Loaded[index]);

        public static Scene GetSceneByName(string name) => new Scene(s_Loaded.FirstOrDefault(s => s.Name == name || s.Path == name));

        public static Scene GetSceneByPath(string scenePath) => new Scene(s_Loaded.FirstOrDefault(s => s.Path == scenePath));

        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(s_Loaded.FirstOrDefault(s => s.BuildIndex == buildIndex));

        public static Scene CreateScene(string sceneName)
        {
            var data = NewScene(sceneName, -1);
            data.IsLoaded = true;
            s_Loaded.Add(data);
            return new Scene(data);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // An invalid scene or null object is silently ignored here, where the engine reports
            // an error.
            if (go == null || scene.Data == null) return;
            // A child object is first detached, keeping its world pose; the engine moves only root
            // objects and refuses a child.
            if (go.transform.parent != null) go.transform.SetParent(null, true);
            go.m_Scene = scene.Data;
        }

        private static Registration Find(string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName)) return null;
            var shortName = System.IO.Path.GetFileNameWithoutExtension(sceneName);
            return s_Registered.Values.FirstOrDefault(r => r.Name == sceneName)
                ?? s_Registered.Values.FirstOrDefault(r => string.Equals(r.Name, shortName, StringComparison.OrdinalIgnoreCase));
        }

        private static Registration Find(int buildIndex) => s_Registered.TryGetValue(buildIndex, out var r) ? r : null;

        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Queue(Find(sceneBuildIndex), mode, "build index " + sceneBuildIndex);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(Find(sceneName), mode, "'" + sceneName + "'");
        public static Scene LoadScene(int sceneBuildIndex, LoadSceneParameters parameters)
        {
            Queue(Find(sceneBuildIndex), parameters.loadSceneMode, "build index " + sceneBuildIndex);
            // Returns the default, invalid Scene here, while the engine returns the scene being
            // loaded, whose handle is valid before the load finishes.
            return default;
        }

        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters)
        {
            Queue(Find(sceneName), parameters.loadSceneMode, "'" + sceneName + "'");
            return default;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Queue(Find(sceneBuildIndex), mode, "build index " + sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(Find(sceneName), mode, "'" + sceneName + "'");
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneParameters parameters) => Queue(Find(sceneBuildIndex), parameters.loadSceneMode, "build index " + sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => Queue(Find(sceneName), parameters.loadSceneMode, "'" + sceneName + "'");

        private static AsyncOperation Queue(Registration registration, LoadSceneMode mode, string what)
        {
            if (registration == null)
            {
                Debug.LogError("Scene " + what + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            // Progress jumps straight to 0.9, the value the engine holds while
            // allowSceneActivation is false; the whole load then runs at once inside
            // ProcessPendingLoads.
            op.SetProgress(0.9f);
            s_Pending.Add(new PendingLoad { Scene = registration, Mode = mode, Operation = op });
            return op;
        }

        internal static void ProcessPendingLoads()
        {
            while (s_Pending.Count > 0)
            {
                var next = s_Pending[0];
                if (!next.Operation.allowSceneActivation) return;
                s_Pending.RemoveAt(0);
                Load(next.Scene, next.Mode);
                next.Operation.Complete();
            }
        }

        internal static void LoadSceneNow(int buildIndex, LoadSceneMode mode)
        {
            var registration = Find(buildIndex);
            if (registration == null)
            {
                Debug.LogError("Scene with build index " + buildIndex + " has not been registered (EngineLoop.RegisterScene).");
                return;
            }
            Load(registration, mode);
        }

        private static void Load(Registration registration, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var old in s_Loaded.ToArray())
                {
                    Unload(old);
                }
            }
            var data = NewScene(registration.Name, registration.BuildIndex);
            s_Loaded.Add(data);
            var previousActive = s_Active;
            if (mode == LoadSceneMode.Single) s_Active = data;
            var previousBuilding = s_Building;
            s_Building = data;
            EngineLoop.BeginDeferActivation();
            try
            {
                registration.Build?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                EngineLoop.EndDeferActivation();
                s_Building = previousBuilding;
            }
            data.IsLoaded = true;
            Time.s_LevelLoadTime = Time.s_Time;
            foreach (var root in RootsOf(data))
            {
                if (!root.m_Destroyed && root.activeSelf) root.ActivateTree();
            }
            sceneLoaded?.Invoke(new Scene(data), mode);
            if (mode == LoadSceneMode.Single && previousActive != data) activeSceneChanged?.Invoke(new Scene(previousActive), new Scene(data));
        }

        private static void Unload(SceneData scene)
        {
            foreach (var root in RootsOf(scene))
            {
                root.DestroyNow();
            }
            scene.IsLoaded = false;
            s_Loaded.Remove(scene);
            if (s_Active == scene) s_Active = null;
            sceneUnloaded?.Invoke(new Scene(scene));
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene, UnloadSceneOptions.None);

        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            var data = scene.Data;
            if (data == null || !s_Loaded.Contains(data)) return null;
            // Unloads at once and then returns an already completed operation, where the engine
            // unloads over later frames; the options are ignored here, and even the last loaded
            // scene can be unloaded, which the engine does not allow.
            Unload(data);
            if (s_Active == null) s_Active = s_Loaded.FirstOrDefault();
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        internal static void UnloadAllForQuit()
        {
            foreach (var scene in s_Loaded.ToArray())
            {
                Unload(scene);
            }
            if (s_DontDestroy != null)
            {
                foreach (var root in RootsOf(s_DontDestroy)) root.DestroyNow();
            }
        }
    }
}
