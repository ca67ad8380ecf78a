// Stand-in for Zenject (outside library), written from the program's calls: prefab-based factory bindings and PrefabFactory.
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public partial class FactoryFromBinder<TContract>
    {
        /// <summary>Create clones the prefab, injects it (the Create arguments go to the wanted component) and returns that component.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromComponentInNewPrefab(Object prefab)
        {
            var concreteType = FactoryInfo.ConcreteType;
            FactoryInfo.Creator = (c, a) => c.InstantiatePrefabForComponentExplicit(concreteType, prefab, a);
            return this;
        }

        /// <summary>Create adds a new, injected component of the concrete type on a new game object.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNewComponentOnNewGameObject()
        {
            var concreteType = FactoryInfo.ConcreteType;
            FactoryInfo.Creator = (c, a) => c.InstantiateComponentOnNewGameObject(concreteType, concreteType.Name, a);
            return this;
        }
    }

    public partial class FactoryFromBinder<TParam1, TContract>
    {
        /// <summary>Create clones the prefab, injects it (the Create arguments go to the wanted component) and returns that component.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromComponentInNewPrefab(Object prefab)
        {
            var concreteType = FactoryInfo.ConcreteType;
            FactoryInfo.Creator = (c, a) => c.InstantiatePrefabForComponentExplicit(concreteType, prefab, a);
            return this;
        }

        /// <summary>Create adds a new, injected component of the concrete type on a new game object.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNewComponentOnNewGameObject()
        {
            var concreteType = FactoryInfo.ConcreteType;
            FactoryInfo.Creator = (c, a) => c.InstantiateComponentOnNewGameObject(concreteType, concreteType.Name, a);
            return this;
        }
    }

    public partial class FactoryFromBinder<TParam1, TParam2, TContract>
    {
        /// <summary>Create clones the prefab, injects it (the Create arguments go to the wanted component) and returns that component.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromComponentInNewPrefab(Object prefab)
        {
            var concreteType = FactoryInfo.ConcreteType;
            FactoryInfo.Creator = (c, a) => c.InstantiatePrefabForComponentExplicit(concreteType, prefab, a);
            return this;
        }

        /// <summary>Create adds a new, injected component of the concrete type on a new game object.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNewComponentOnNewGameObject()
        {
            var concreteType = FactoryInfo.ConcreteType;
            FactoryInfo.Creator = (c, a) => c.InstantiateComponentOnNewGameObject(concreteType, concreteType.Name, a);
            return this;
        }
    }

    public partial class FactoryFromBinder<TParam1, TParam2, TParam3, TContract>
    {
        /// <summary>Create clones the prefab, injects it (the Create arguments go to the wanted component) and returns that component.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromComponentInNewPrefab(Object prefab)
        {
            var concreteType = FactoryInfo.ConcreteType;
            FactoryInfo.Creator = (c, a) => c.InstantiatePrefabForComponentExplicit(concreteType, prefab, a);
            return this;
        }

        /// <summary>Create adds a new, injected component of the concrete type on a new game object.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNewComponentOnNewGameObject()
        {
            var concreteType = FactoryInfo.ConcreteType;
            FactoryInfo.Creator = (c, a) => c.InstantiateComponentOnNewGameObject(concreteType, concreteType.Name, a);
            return this;
        }
    }

    public partial class FactoryFromBinder<TParam1, TParam2, TParam3, TParam4, TContract>
    {
        /// <summary>Create clones the prefab, injects it (the Create arguments go to the wanted component) and returns that component.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromComponentInNewPrefab(Object prefab)
        {
            var concreteType = FactoryInfo.ConcreteType;
            FactoryInfo.Creator = (c, a) => c.InstantiatePrefabForComponentExplicit(concreteType, prefab, a);
            return this;
        }

        /// <summary>Create adds a new, injected component of the concrete type on a new game object.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNewComponentOnNewGameObject()
        {
            var concreteType = FactoryInfo.ConcreteType;
            FactoryInfo.Creator = (c, a) => c.InstantiateComponentOnNewGameObject(concreteType, concreteType.Name, a);
            return this;
        }
    }

    /// <summary>Creates the component T from any prefab given to Create (bound with FromFactory&lt;PrefabFactory&lt;T&gt;&gt;).</summary>
    public class PrefabFactory<T> : IFactory<Object, T>
    {
        [Inject]
        private readonly DiContainer _container = null;

        public DiContainer Container => _container;

        public virtual T Create(Object prefab)
        {
            return _container.InstantiatePrefabForComponent<T>(prefab);
        }
    }

    public class PrefabFactory<TParam1, T> : IFactory<Object, TParam1, T>
    {
        [Inject]
        private readonly DiContainer _container = null;

        public virtual T Create(Object prefab, TParam1 param1)
        {
            return _container.InstantiatePrefabForComponent<T>(prefab, new object[] { param1 });
        }
    }
}
