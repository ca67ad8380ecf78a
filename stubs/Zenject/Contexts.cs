// Stand-in for Zenject (outside library), written from the program's calls: the project and scene contexts.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    /// <summary>
    /// Owns a container and the installers that fill it. Installing runs the plain installers, then
    /// the ScriptableObject installers, the MonoInstallers and the installer prefabs, in list order.
    /// </summary>
    public abstract class Context : MonoBehaviour
    {
        [SerializeField]
        private List<ScriptableObjectInstaller> _scriptableObjectInstallers = new List<ScriptableObjectInstaller>();

        [SerializeField]
        private List<MonoInstaller> _monoInstallers = new List<MonoInstaller>();

        [SerializeField]
        private List<MonoInstaller> _installerPrefabs = new List<MonoInstaller>();

        private readonly List<InstallerBase> _normalInstallers = new List<InstallerBase>();
        private readonly List<Type> _normalInstallerTypes = new List<Type>();

        public abstract DiContainer Container { get; }

        public IEnumerable<MonoInstaller> Installers
        {
            get => _monoInstallers;
            set
            {
                _monoInstallers.Clear();
                _monoInstallers.AddRange(value);
            }
        }

        public IEnumerable<MonoInstaller> InstallerPrefabs
        {
            get => _installerPrefabs;
            set
            {
                _installerPrefabs.Clear();
                _installerPrefabs.AddRange(value);
            }
        }

        public IEnumerable<ScriptableObjectInstaller> ScriptableObjectInstallers
        {
            get => _scriptableObjectInstallers;
            set
            {
                _scriptableObjectInstallers.Clear();
                _scriptableObjectInstallers.AddRange(value);
            }
        }

        public IEnumerable<InstallerBase> NormalInstallers => _normalInstallers;

        public void AddNormalInstaller(InstallerBase installer)
        {
            _normalInstallers.Add(installer);
        }

        public void AddNormalInstallerType(Type installerType)
        {
            _normalInstallerTypes.Add(installerType);
        }

        protected void InstallInstallers()
        {
            foreach (var installer in _normalInstallers)
            {
                Container.Inject(installer);
                installer.InstallBindings();
            }
            foreach (var installerType in _normalInstallerTypes)
            {
                ((InstallerBase)Container.Instantiate(installerType)).InstallBindings();
            }
            foreach (var installer in _scriptableObjectInstallers.Where(i => i != null))
            {
                Container.Inject(installer);
                installer.InstallBindings();
            }
            foreach (var installer in _monoInstallers.Where(i => i != null))
            {
                Container.Inject(installer);
                installer.InstallBindings();
            }
            foreach (var prefab in _installerPrefabs.Where(i => i != null))
            {
                var installer = Container.InstantiatePrefabForComponent<MonoInstaller>(prefab, transform);
                installer.InstallBindings();
            }
        }

        /// <summary>Binds the life-cycle managers, runs the installers, injects the given scene scripts and builds the roots.</summary>
        protected void InstallAndResolve(IEnumerable<MonoBehaviour> sceneObjects, MonoKernel kernel)
        {
            // Objects the project container makes live under it (and so survive scene changes); a
            // scene container makes them at the scene root.
            Container.DefaultParent = this is ProjectContext ? transform : null;
            Container.Bind<Context>().FromInstance(this);
            Container.Bind(GetType()).FromInstance(this);
            Container.Bind<InitializableManager>().AsSingle();
            Container.Bind<TickableManager>().AsSingle();
            Container.Bind<DisposableManager>().AsSingle();

            InstallInstallers();

            foreach (var behaviour in sceneObjects)
            {
                if (behaviour != null && !(behaviour is Context) && !(behaviour is MonoKernel) && !(behaviour is MonoInstallerBase))
                {
                    Container.QueueForInject(behaviour);
                }
            }

            Container.ResolveRoots();
            Container.Inject(kernel);
            kernel.Prepare();
        }
    }

    /// <summary>
    /// Runs the context's managers from the engine's player loop: initializables on Start, tickables
    /// on Update/LateUpdate/FixedUpdate, disposables when destroyed.
    /// </summary>
    public class MonoKernel : MonoBehaviour
    {
        [Inject]
        private InitializableManager _initializableManager = null;

        [Inject]
        private TickableManager _tickableManager = null;

        [Inject]
        private DisposableManager _disposableManager = null;

        private bool _initialized;
        private bool _disposed;

        internal void Prepare()
        {
            _tickableManager.Initialize();
            _disposableManager.Initialize();
        }

        public virtual void Start()
        {
            Initialize();
        }

        public void Initialize()
        {
            if (_initialized || _initializableManager == null)
            {
                return;
            }
            _initialized = true;
            _initializableManager.Initialize();
        }

        public virtual void Update()
        {
            if (_initialized)
            {
                _tickableManager.Update();
            }
        }

        public virtual void FixedUpdate()
        {
            if (_initialized)
            {
                _tickableManager.FixedUpdate();
            }
        }

        public virtual void LateUpdate()
        {
            if (_initialized)
            {
                _tickableManager.LateUpdate();
            }
        }

        public virtual void OnDestroy()
        {
            if (_disposed || _disposableManager == null)
            {
                return;
            }
            _disposed = true;
            _disposableManager.Dispose();
            _disposableManager.LateDispose();
        }
    }

    public class ProjectKernel : MonoKernel
    {
    }

    public class SceneKernel : MonoKernel
    {
    }

    /// <summary>
    /// The application-wide context, set up on first use of Instance: a ProjectContext object made
    /// beforehand (with its installers) is used, otherwise an empty one is made. Every scene
    /// container has this container as its parent.
    /// </summary>
    public class ProjectContext : Context
    {
        public const string ProjectContextResourcePath = "ProjectContext";

        private static ProjectContext s_instance;

        private DiContainer _container;

        public override DiContainer Container => _container;

        public static bool HasInstance => s_instance != null;

        public static ProjectContext Instance
        {
            get
            {
                if (s_instance == null)
                {
                    InstantiateAndInitialize();
                }
                return s_instance;
            }
        }

        public void EnsureIsInitialized()
        {
        }

        /// <summary>
        /// Uses the ProjectContext object already made by the start (as the engine would load the
        /// project context prefab, installers set), or makes an empty one.
        /// </summary>
        private static void InstantiateAndInitialize()
        {
            var existing = FindObjectOfType<ProjectContext>(true);
            GameObject gameObject;
            if (existing != null)
            {
                gameObject = existing.gameObject;
            }
            else
            {
                gameObject = new GameObject(ProjectContextResourcePath);
            }
            var wasActive = existing == null || gameObject.activeSelf;
            gameObject.SetActive(false);

            s_instance = existing ?? gameObject.AddComponent<ProjectContext>();
            DontDestroyOnLoad(gameObject);
            try
            {
                s_instance.Initialize();
            }
            catch
            {
                s_instance = null;
                throw;
            }
            gameObject.SetActive(wasActive);
        }

        private void Initialize()
        {
            _container = new DiContainer();
            var kernel = gameObject.GetComponent<ProjectKernel>() ?? gameObject.AddComponent<ProjectKernel>();
            InstallAndResolve(Enumerable.Empty<MonoBehaviour>(), kernel);
        }

        protected virtual void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
        }
    }

    /// <summary>
    /// The context of a scene: when the scene starts (Awake) it makes a container under the project
    /// context's, runs its installers, injects the scene's scripts and builds the non-lazy bindings;
    /// its kernel then runs the initializables on Start and ticks every frame.
    /// </summary>
    public class SceneContext : Context
    {
        [SerializeField]
        private bool _autoRun = true;

        private DiContainer _container;
        private bool _hasInstalled;

        public override DiContainer Container => _container;

        public bool HasInstalled => _hasInstalled;

        public bool AutoRun
        {
            get => _autoRun;
            set => _autoRun = value;
        }

        public event Action PreInstall;

        public event Action PostInstall;

        public event Action PostResolve;

        public virtual void Awake()
        {
            if (_autoRun)
            {
                Run();
            }
        }

        public void Run()
        {
            if (_hasInstalled)
            {
                return;
            }
            _hasInstalled = true;
            _container = new DiContainer(ProjectContext.Instance.Container);
            PreInstall?.Invoke();
            var sceneObjects = FindObjectsOfType<MonoBehaviour>(true)
                .Where(b => b.transform.root.GetComponent<ProjectContext>() == null)
                .ToList();
            var kernel = gameObject.GetComponent<SceneKernel>() ?? gameObject.AddComponent<SceneKernel>();
            InstallAndResolve(sceneObjects, kernel);
            PostInstall?.Invoke();
            PostResolve?.Invoke();
        }
    }
}
