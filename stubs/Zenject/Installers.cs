// Stand-in for Zenject (outside library), written from the program's calls: plain (static) installers.
namespace Zenject
{
    public interface IInstaller
    {
        void InstallBindings();

        bool IsEnabled { get; }
    }

    /// <summary>An installer built by the container: Container is injected, then InstallBindings adds the bindings.</summary>
    public abstract class InstallerBase : IInstaller
    {
        [Inject]
        private DiContainer _container = null;

        protected DiContainer Container => _container;

        public virtual bool IsEnabled => true;

        public abstract void InstallBindings();
    }

    public abstract class Installer : InstallerBase
    {
    }

    /// <summary>Installer&lt;TDerived&gt;.Install(container) builds the installer in the container and runs it.</summary>
    public abstract class Installer<TDerived> : InstallerBase
        where TDerived : Installer<TDerived>
    {
        public static void Install(DiContainer container)
        {
            container.Instantiate<TDerived>().InstallBindings();
        }
    }

    /// <summary>The arguments given to Install go to the installer's constructor (matched by type, in order).</summary>
    public abstract class Installer<TParam1, TDerived> : InstallerBase
        where TDerived : Installer<TParam1, TDerived>
    {
        public static void Install(DiContainer container, TParam1 p1)
        {
            container.InstantiateExplicit(typeof(TDerived), new System.Collections.Generic.List<TypeValuePair>
            {
                new TypeValuePair(typeof(TParam1), p1),
            }).As<TDerived>().InstallBindings();
        }
    }

    public abstract class Installer<TParam1, TParam2, TDerived> : InstallerBase
        where TDerived : Installer<TParam1, TParam2, TDerived>
    {
        public static void Install(DiContainer container, TParam1 p1, TParam2 p2)
        {
            container.InstantiateExplicit(typeof(TDerived), new System.Collections.Generic.List<TypeValuePair>
            {
                new TypeValuePair(typeof(TParam1), p1),
                new TypeValuePair(typeof(TParam2), p2),
            }).As<TDerived>().InstallBindings();
        }
    }

    public abstract class Installer<TParam1, TParam2, TParam3, TDerived> : InstallerBase
        where TDerived : Installer<TParam1, TParam2, TParam3, TDerived>
    {
        public static void Install(DiContainer container, TParam1 p1, TParam2 p2, TParam3 p3)
        {
            container.InstantiateExplicit(typeof(TDerived), new System.Collections.Generic.List<TypeValuePair>
            {
                new TypeValuePair(typeof(TParam1), p1),
                new TypeValuePair(typeof(TParam2), p2),
                new TypeValuePair(typeof(TParam3), p3),
            }).As<TDerived>().InstallBindings();
        }
    }

    public partial class DiContainer
    {
        /// <summary>Builds the installer in this container (extra arguments go to its constructor) and runs it.</summary>
        public void Install<TInstaller>() where TInstaller : InstallerBase
        {
            Instantiate<TInstaller>().InstallBindings();
        }

        public void Install<TInstaller>(object[] extraArgs) where TInstaller : InstallerBase
        {
            Instantiate<TInstaller>(extraArgs).InstallBindings();
        }
    }

    internal static class ObjectCastExtensions
    {
        internal static T As<T>(this object value)
        {
            return (T)value;
        }
    }
}
