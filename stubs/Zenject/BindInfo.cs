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
        // null: the contract type itself is built.
        internal Type ConcreteType;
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

        private bool _hasCached;
        private object _cached;
        private bool _creating;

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

        internal Type GetConcreteType(Type contractType)
        {
            return ConcreteType ?? contractType;
        }

        internal object GetInstance(InjectContext context, Type contractType)
        {
            lock (Container.SyncRoot)
            {
                var isCached = Scope == ScopeTypes.Singleton || Scope == ScopeTypes.Cached;
                if (isCached && _hasCached)
                {
                    return _cached;
                }

                var concreteType = GetConcreteType(contractType);
                // AsSingle on a new object: every AsSingle binding of the same concrete type in this
                // container shares one instance.
                var sharedSingleton = Scope == ScopeTypes.Singleton && Creator == null;
                if (sharedSingleton && Container.Singletons.TryGetValue(concreteType, out var existing))
                {
                    _cached = existing;
                    _hasCached = true;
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
                    if (_creating)
                    {
                        throw new ZenjectException($"Circular dependency found while building '{concreteType}' (asked for '{contractType}')");
                    }
                    _creating = true;
                    try
                    {
                        instance = Creator != null
                            ? Creator(context, concreteType)
                            : Container.InstantiateExplicit(concreteType, Arguments, context);
                    }
                    finally
                    {
                        _creating = false;
                    }
                }

                if (isCached)
                {
                    _cached = instance;
                    _hasCached = true;
                    if (sharedSingleton)
                    {
                        Container.Singletons[concreteType] = instance;
                    }
                }
                return instance;
            }
        }

        internal BindInfo CloneInto(DiContainer container)
        {
            var copy = new BindInfo(container)
            {
                Identifier = Identifier,
                ConcreteType = ConcreteType,
                Creator = Creator,
                CreatorIsInstance = CreatorIsInstance,
                Scope = Scope,
                Condition = Condition,
                NonLazy = NonLazy,
                CopyIntoAllSubContainers = CopyIntoAllSubContainers,
                Factory = Factory?.Clone(),
            };
            copy.ContractTypes.AddRange(ContractTypes);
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
                var isCached = Scope == ScopeTypes.Singleton || Scope == ScopeTypes.Cached;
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
