// Stand-in for Zenject (outside library), written from the program's calls: installers that are scene scripts or assets.
using UnityEngine;

namespace Zenject
{
    /// <summary>An installer placed on a game object; the context injects Container into it, then calls InstallBindings.</summary>
    public class MonoInstallerBase : MonoBehaviour, IInstaller
    {
        [Inject]
        private DiContainer _container = null;

        protected DiContainer Container => _container;

        public virtual bool IsEnabled => enabled;

        public virtual void Start()
        {
        }

        public virtual void InstallBindings()
        {
            throw new ZenjectException($"InstallBindings is not implemented by '{GetType()}'");
        }
    }

    public class MonoInstaller : MonoInstallerBase
    {
    }

    public class MonoInstaller<TDerived> : MonoInstaller
        where TDerived : MonoInstaller<TDerived>
    {
    }

    /// <summary>An installer kept as an asset; the context injects Container into it, then calls InstallBindings.</summary>
    public class ScriptableObjectInstallerBase : ScriptableObject, IInstaller
    {
        [Inject]
        private DiContainer _container = null;

        protected DiContainer Container => _container;

        public virtual bool IsEnabled => true;

        public virtual void InstallBindings()
        {
            throw new ZenjectException($"InstallBindings is not implemented by '{GetType()}'");
        }
    }

    public class ScriptableObjectInstaller : ScriptableObjectInstallerBase
    {
    }

    public class ScriptableObjectInstaller<TDerived> : ScriptableObjectInstaller
        where TDerived : ScriptableObjectInstaller<TDerived>
    {
    }
}
