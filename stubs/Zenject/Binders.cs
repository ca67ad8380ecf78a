// Stand-in for Zenject (outside library), written from the program's calls: the fluent binder chain.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenject
{
    public class IfNotBoundBinder
    {
        public IfNotBoundBinder(BindInfo bindInfo)
        {
            BindInfo = bindInfo;
        }

        protected internal BindInfo BindInfo { get; }

        /// <summary>Keeps this binding only for the contracts nothing else in this container answers yet.</summary>
        public void IfNotBound()
        {
            BindInfo.Container.DropIfAlreadyBound(BindInfo);
        }
    }

    public class NonLazyBinder : IfNotBoundBinder
    {
        public NonLazyBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        /// <summary>The instance is built when the container starts, even if nothing asks for it.</summary>
        public IfNotBoundBinder NonLazy()
        {
            BindInfo.NonLazy = true;
            return this;
        }

        public IfNotBoundBinder Lazy()
        {
            BindInfo.NonLazy = false;
            return this;
        }
    }

    public class CopyNonLazyBinder : NonLazyBinder
    {
        public CopyNonLazyBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        public NonLazyBinder CopyIntoAllSubContainers()
        {
            BindInfo.CopyIntoAllSubContainers = true;
            return this;
        }

        public NonLazyBinder CopyIntoDirectSubContainers()
        {
            BindInfo.CopyIntoDirectSubContainers = true;
            return this;
        }
    }

    public class ConditionCopyNonLazyBinder : CopyNonLazyBinder
    {
        public ConditionCopyNonLazyBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        /// <summary>The binding only answers lookups for which the condition holds (tested at each lookup).</summary>
        public CopyNonLazyBinder When(Func<InjectContext, bool> condition)
        {
            BindInfo.Condition = condition;
            return this;
        }

        public CopyNonLazyBinder WhenInjectedInto<T>()
        {
            return WhenInjectedInto(typeof(T));
        }

        public CopyNonLazyBinder WhenInjectedInto(params Type[] targets)
        {
            return When(c => c.ObjectType != null && targets.Any(t => t.IsAssignableFrom(c.ObjectType)));
        }

        public CopyNonLazyBinder WhenNotInjectedInto<T>()
        {
            return When(c => c.ObjectType == null || !typeof(T).IsAssignableFrom(c.ObjectType));
        }
    }

    public class ArgConditionCopyNonLazyBinder : ConditionCopyNonLazyBinder
    {
        public ArgConditionCopyNonLazyBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        private List<TypeValuePair> TargetArguments => BindInfo.Factory != null ? BindInfo.Factory.Arguments : BindInfo.Arguments;

        /// <summary>Extra constructor/inject arguments, matched to parameters by type before the container is asked.</summary>
        public ConditionCopyNonLazyBinder WithArguments<T1>(T1 arg1)
        {
            return WithArgumentsExplicit(new[] { new TypeValuePair(typeof(T1), arg1) });
        }

        public ConditionCopyNonLazyBinder WithArguments<T1, T2>(T1 arg1, T2 arg2)
        {
            return WithArgumentsExplicit(new[] { new TypeValuePair(typeof(T1), arg1), new TypeValuePair(typeof(T2), arg2) });
        }

        public ConditionCopyNonLazyBinder WithArguments<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3)
        {
            return WithArgumentsExplicit(new[] { new TypeValuePair(typeof(T1), arg1), new TypeValuePair(typeof(T2), arg2), new TypeValuePair(typeof(T3), arg3) });
        }

        public ConditionCopyNonLazyBinder WithArguments<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            return WithArgumentsExplicit(new[]
            {
                new TypeValuePair(typeof(T1), arg1), new TypeValuePair(typeof(T2), arg2), new TypeValuePair(typeof(T3), arg3),
                new TypeValuePair(typeof(T4), arg4),
            });
        }

        public ConditionCopyNonLazyBinder WithArguments<T1, T2, T3, T4, T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5)
        {
            return WithArgumentsExplicit(new[]
            {
                new TypeValuePair(typeof(T1), arg1), new TypeValuePair(typeof(T2), arg2), new TypeValuePair(typeof(T3), arg3),
                new TypeValuePair(typeof(T4), arg4), new TypeValuePair(typeof(T5), arg5),
            });
        }

        public ConditionCopyNonLazyBinder WithArguments<T1, T2, T3, T4, T5, T6>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6)
        {
            return WithArgumentsExplicit(new[]
            {
                new TypeValuePair(typeof(T1), arg1), new TypeValuePair(typeof(T2), arg2), new TypeValuePair(typeof(T3), arg3),
                new TypeValuePair(typeof(T4), arg4), new TypeValuePair(typeof(T5), arg5), new TypeValuePair(typeof(T6), arg6),
            });
        }

        public ConditionCopyNonLazyBinder WithArgumentsExplicit(IEnumerable<TypeValuePair> extraArgs)
        {
            // Each WithArguments or WithArgumentsExplicit call appends to the existing list in
            // this stub, so two calls leave both sets of arguments. Zenject instead assigns a new
            // argument list, so only the last call counts.
            TargetArguments.AddRange(extraArgs);
            return this;
        }
    }

    /// <summary>
    /// This stub adds no members here, unlike Zenject, whose class of this name offers
    /// WithConcreteId.
    /// </summary>
    public class ConcreteIdArgConditionCopyNonLazyBinder : ArgConditionCopyNonLazyBinder
    {
        public ConcreteIdArgConditionCopyNonLazyBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }
    }

    public class ScopeConcreteIdArgConditionCopyNonLazyBinder : ConcreteIdArgConditionCopyNonLazyBinder
    {
        public ScopeConcreteIdArgConditionCopyNonLazyBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        /// <summary>
        /// One instance for the binding (for a new object: one per concrete type in this container).
        /// On a factory binding the scope applies to the objects the factory creates.
        /// </summary>
        public ConcreteIdArgConditionCopyNonLazyBinder AsSingle()
        {
            return SetScope(ScopeTypes.Singleton);
        }

        /// <summary>One instance for this binding statement.</summary>
        public ConcreteIdArgConditionCopyNonLazyBinder AsCached()
        {
            return SetScope(ScopeTypes.Cached);
        }

        /// <summary>A new instance for each lookup.</summary>
        public ConcreteIdArgConditionCopyNonLazyBinder AsTransient()
        {
            return SetScope(ScopeTypes.Transient);
        }

        private ConcreteIdArgConditionCopyNonLazyBinder SetScope(ScopeTypes scope)
        {
            if (BindInfo.Factory != null)
            {
                BindInfo.Factory.Scope = scope;
            }
            else
            {
                BindInfo.Scope = scope;
            }
            return this;
        }
    }

    public class IdScopeConcreteIdArgConditionCopyNonLazyBinder : ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        public IdScopeConcreteIdArgConditionCopyNonLazyBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder WithId(object identifier)
        {
            BindInfo.Identifier = identifier;
            return this;
        }

        internal void SetInstance(object instance)
        {
            BindInfo.Creator = (c, t) => instance;
            BindInfo.CreatorIsInstance = true;
            if (instance != null)
            {
                BindInfo.ConcreteType = BindInfo.ConcreteType ?? instance.GetType();
            }
            if (DiContainer.NeedsInjection(instance))
            {
                BindInfo.Container.QueueForInject(instance);
            }
        }
    }

    /// <summary>Where the instances of a binding come from.</summary>
    public partial class FromBinder : ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        public FromBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        /// <summary>A new object of the concrete type, its constructor and [Inject] members filled by the container.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNew()
        {
            BindInfo.Creator = null;
            BindInfo.CreatorIsInstance = false;
            return this;
        }

        protected ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstanceBase(object instance)
        {
            new IdScopeConcreteIdArgConditionCopyNonLazyBinder(BindInfo).SetInstance(instance);
            return this;
        }

        protected ScopeConcreteIdArgConditionCopyNonLazyBinder FromMethodBase(Func<InjectContext, object> method)
        {
            BindInfo.Creator = (c, t) => method(c);
            BindInfo.CreatorIsInstance = false;
            return this;
        }

        /// <summary>Asks the container for the concrete type (To&lt;T&gt;) again, e.g. to share another binding's instance.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromResolve()
        {
            return FromResolve(null);
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromResolve(object subIdentifier)
        {
            var container = BindInfo.Container;
            BindInfo.Creator = (c, t) => container.Resolve(new InjectContext(container, t, subIdentifier, false)
            {
                ObjectType = c.ObjectType,
                ObjectInstance = c.ObjectInstance,
                ParentContext = c,
            });
            BindInfo.CreatorIsInstance = false;
            return this;
        }

        /// <summary>The instance is made by an IFactory built once by the container for this binding.</summary>
        protected ScopeConcreteIdArgConditionCopyNonLazyBinder FromFactoryBase<TConcrete>(Type factoryType)
        {
            var container = BindInfo.Container;
            IFactory<TConcrete> factory = null;
            BindInfo.Creator = (c, t) =>
            {
                factory = factory ?? (IFactory<TConcrete>)container.Instantiate(factoryType);
                return factory.Create();
            };
            BindInfo.CreatorIsInstance = false;
            return this;
        }
    }

    public class FromBinderNonGeneric : FromBinder
    {
        public FromBinderNonGeneric(BindInfo bindInfo) : base(bindInfo)
        {
        }

        /// <summary>
        /// Unlike Zenject, this stub does not check that the instance derives from the bound
        /// contract types, so a mismatched instance is only noticed, if at all, when it is
        /// injected.
        /// </summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstance(object instance)
        {
            return FromInstanceBase(instance);
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromMethod<TConcrete>(Func<InjectContext, TConcrete> method)
        {
            return FromMethodBase(c => method(c));
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromMethod<TConcrete>(Func<TConcrete> method)
        {
            return FromMethodBase(c => method());
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromFactory<TConcrete, TFactory>() where TFactory : IFactory<TConcrete>
        {
            return FromFactoryBase<TConcrete>(typeof(TFactory));
        }
    }

    public class FromBinderGeneric<TContract> : FromBinder
    {
        public FromBinderGeneric(BindInfo bindInfo) : base(bindInfo)
        {
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstance(TContract instance)
        {
            return FromInstanceBase(instance);
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromMethod(Func<InjectContext, TContract> method)
        {
            return FromMethodBase(c => method(c));
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromMethod(Func<TContract> method)
        {
            return FromMethodBase(c => method());
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromFactory<TFactory>() where TFactory : IFactory<TContract>
        {
            return FromFactoryBase<TContract>(typeof(TFactory));
        }
    }

    public class ConcreteBinderGeneric<TContract> : FromBinderGeneric<TContract>
    {
        public ConcreteBinderGeneric(BindInfo bindInfo) : base(bindInfo)
        {
        }

        public FromBinderGeneric<TConcrete> To<TConcrete>() where TConcrete : TContract
        {
            BindInfo.ConcreteType = typeof(TConcrete);
            return new FromBinderGeneric<TConcrete>(BindInfo);
        }

        /// <summary>Several concrete types: the contract gets one instance of each (ResolveAll / List injection).</summary>
        public FromBinderNonGeneric To(params Type[] concreteTypes)
        {
            BindInfo.ConcreteTypes.Clear();
            BindInfo.ConcreteTypes.AddRange(concreteTypes);
            return new FromBinderNonGeneric(BindInfo);
        }
    }

    public class ConcreteIdBinderGeneric<TContract> : ConcreteBinderGeneric<TContract>
    {
        public ConcreteIdBinderGeneric(BindInfo bindInfo) : base(bindInfo)
        {
        }

        public ConcreteBinderGeneric<TContract> WithId(object identifier)
        {
            BindInfo.Identifier = identifier;
            return this;
        }
    }

    public class ConcreteBinderNonGeneric : FromBinderNonGeneric
    {
        public ConcreteBinderNonGeneric(BindInfo bindInfo) : base(bindInfo)
        {
        }

        public FromBinderNonGeneric To<TConcrete>()
        {
            return To(typeof(TConcrete));
        }

        public FromBinderNonGeneric To(params Type[] concreteTypes)
        {
            BindInfo.ConcreteTypes.Clear();
            BindInfo.ConcreteTypes.AddRange(concreteTypes);
            return this;
        }
    }

    public class ConcreteIdBinderNonGeneric : ConcreteBinderNonGeneric
    {
        public ConcreteIdBinderNonGeneric(BindInfo bindInfo) : base(bindInfo)
        {
        }

        public ConcreteBinderNonGeneric WithId(object identifier)
        {
            BindInfo.Identifier = identifier;
            return this;
        }
    }
}
