// Stand-in for Zenject (outside library), written from the program's calls: one binding statement's settings.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public enum ScopeTypes
    {
        Unset,
        Transient,
        Singleton,
        Cached,
    }

    /// <summary>
    /// What one Bind... statement set up: the contract types it answers, where instances come from,
    /// their scope, extra arguments, the condition and the non-lazy flag. The binder chain edits it
    /// in place; it is registered with the container as soon as Bind is called.
    /// </summary>
    public class BindInfo
    {
        internal DiContainer Container;
        internal readonly List<Type> ContractTypes = new List<Type>();
        internal object Identifier;
        // empty: the contract type itself is built; several (To(a, b, ...)): one instance of each.
        internal readonly List<Type> ConcreteTypes = new List<Type>();
        // null: a new object of the concrete type is built (FromNew).
        internal Func<InjectContext, Type, object> Creator;
        internal bool CreatorIsInstance;
        internal ScopeTypes Scope;
        internal readonly List<TypeValuePair> Arguments = new List<TypeValuePair>();
        internal Func<InjectContext, bool> Condition;
        internal bool NonLazy;
        internal bool CopyIntoAllSubContainers;
        internal bool CopyIntoDirectSubContainers;
        internal FactoryBindInfo Factory;

        private readonly Dictionary<Type, object> _cached = new Dictionary<Type, object>();
        private readonly HashSet<Type> _creating = new HashSet<Type>();

        internal BindInfo(DiContainer container)
        {
            Container = container;
        }

        internal bool Matches(InjectContext context, bool testCondition)
        {
            if (!Equals(Identifier, context.Identifier))
            {
                return false;
            }
            return !testCondition || Condition == null || Condition(context);
        }

        internal Type ConcreteType
        {
            get => ConcreteTypes.Count > 0 ? ConcreteTypes[0] : null;
            set
            {
                ConcreteTypes.Clear();
                if (value != null)
                {
                    ConcreteTypes.Add(value);
                }
            }
        }

        /// <summary>The instance sources of the binding: one per concrete type (one for the contract itself when none).</summary>
        internal IEnumerable<Type> ProviderTypes => ConcreteTypes.Count > 1 ? ConcreteTypes : new[] { ConcreteType };

        internal Type GetConcreteType(Type contractType, Type providerType)
        {
            return providerType ?? ConcreteType ?? contractType;
        }

        internal object GetInstance(InjectContext context, Type contractType, Type providerType)
        {
            lock (Container.SyncRoot)
            {
                var concreteType = GetConcreteType(contractType, providerType);
                // With no To type, a custom source (instance, method, ...) gives one cached object for all contracts.
                var cacheKey = ConcreteTypes.Count == 0 && Creator != null ? typeof(BindInfo) : concreteType;
                var isCached = Scope == ScopeTypes.Singleton || Scope == ScopeTypes.Cached;
                if (isCached && _cached.TryGetValue(cacheKey, out var cached))
                {
                    return cached;
                }

                // AsSingle on a new object: every AsSingle binding of the same concrete type in this
                // container shares one instance.
                var sharedSingleton = Scope == ScopeTypes.Singleton && Creator == null;
                if (sharedSingleton && Container.Singletons.TryGetValue(concreteType, out var existing))
                {
                    _cached[cacheKey] = existing;
                    return existing;
                }

                object instance;
                if (CreatorIsInstance)
                {
                    instance = Creator(context, concreteType);
                    Container.InjectIfPending(instance);
                }
                else
                {
                    if (!_creating.Add(cacheKey))
                    {
                        throw new ZenjectException($"Circular dependency found while building '{concreteType}' (asked for '{contractType}')");
                    }
                    try
                    {
                        instance = Creator != null
                            ? Creator(context, concreteType)
                            : Container.InstantiateExplicit(concreteType, Arguments, context, built => Cache(cacheKey, concreteType, built, isCached, sharedSingleton));
                    }
                    finally
                    {
                        _creating.Remove(cacheKey);
                    }
                }

                Cache(cacheKey, concreteType, instance, isCached, sharedSingleton);
                return instance;
            }
        }

        private void Cache(Type cacheKey, Type concreteType, object instance, bool isCached, bool sharedSingleton)
        {
            if (isCached)
            {
                _cached[cacheKey] = instance;
                if (sharedSingleton)
                {
                    Container.Singletons[concreteType] = instance;
                }
            }
        }

        internal BindInfo CloneInto(DiContainer container)
        {
            var copy = new BindInfo(container)
            {
                Identifier = Identifier,
                Creator = Creator,
                CreatorIsInstance = CreatorIsInstance,
                Scope = Scope,
                Condition = Condition,
                NonLazy = NonLazy,
                CopyIntoAllSubContainers = CopyIntoAllSubContainers,
                Factory = Factory?.Clone(),
            };
            copy.ContractTypes.AddRange(ContractTypes);
            copy.ConcreteTypes.AddRange(ConcreteTypes);
            copy.Arguments.AddRange(Arguments);
            return copy;
        }
    }

    /// <summary>How a BindFactory binding builds its products (its To/From/scope/arguments).</summary>
    public class FactoryBindInfo
    {
        internal Type ContractType;
        internal Type ConcreteType;
        // null: a new object of ConcreteType is built with the Create arguments.
        internal Func<DiContainer, List<TypeValuePair>, object> Creator;
        internal ScopeTypes Scope;
        internal readonly List<TypeValuePair> Arguments = new List<TypeValuePair>();

        private bool _hasCached;
        private object _cached;

        internal object Create(DiContainer container, List<TypeValuePair> args)
        {
            lock (container.SyncRoot)
            {
                // AsSingle makes one factory that builds a new object on every Create; AsCached keeps the first.
                var isCached = Scope == ScopeTypes.Cached;
                if (isCached && _hasCached)
                {
                    return _cached;
                }

                var allArgs = new List<TypeValuePair>(args);
                allArgs.AddRange(Arguments);
                var instance = Creator != null
                    ? Creator(container, allArgs)
                    : container.InstantiateExplicit(ConcreteType, allArgs, null);

                if (isCached)
                {
                    _cached = instance;
                    _hasCached = true;
                }
                return instance;
            }
        }

        internal FactoryBindInfo Clone()
        {
            var copy = new FactoryBindInfo
            {
                ContractType = ContractType,
                ConcreteType = ConcreteType,
                Creator = Creator,
                Scope = Scope,
            };
            copy.Arguments.AddRange(Arguments);
            return copy;
        }
    }
}
