// Stand-in for Zenject (outside library), written from the program's calls: the container itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Zenject.Internal;

namespace Zenject
{
    /// <summary>
    /// Holds bindings (contract type -> how to get an instance), builds objects by calling their
    /// constructor and [Inject] members, and looks up missing bindings in its parent container.
    /// </summary>
    public partial class DiContainer
    {
        private readonly Dictionary<Type, List<BindInfo>> _bindings = new Dictionary<Type, List<BindInfo>>();
        private readonly List<BindInfo> _allBindings = new List<BindInfo>();
        private readonly DiContainer _parent;
        private readonly List<object> _injectQueue = new List<object>();
        private readonly HashSet<object> _pendingInject = new HashSet<object>(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();
        private readonly List<KeyValuePair<Type, int>> _executionOrders = new List<KeyValuePair<Type, int>>();
        private bool _rootsResolved;

        public DiContainer() : this(null)
        {
        }

        public DiContainer(DiContainer parentContainer)
        {
            _parent = parentContainer;
            SyncRoot = parentContainer != null ? parentContainer.SyncRoot : new object();
            if (parentContainer != null)
            {
                // Bindings marked CopyIntoAllSubContainers (anywhere up the chain) or
                // CopyIntoDirectSubContainers (in the parent) are repeated here with their own instances.
                var depth = 0;
                for (var c = parentContainer; c != null; c = c._parent, depth++)
                {
                    foreach (var bindInfo in c._allBindings)
                    {
                        if (bindInfo.CopyIntoAllSubContainers || (depth == 0 && bindInfo.CopyIntoDirectSubContainers))
                        {
                            AddBinding(bindInfo.CloneInto(this));
                        }
                    }
                }
            }
        }

        internal object SyncRoot { get; }

        internal Dictionary<Type, object> Singletons => _singletons;

        internal Dictionary<Type, SignalDeclaration> SignalDeclarations { get; } = new Dictionary<Type, SignalDeclaration>();

        public DiContainer ParentContainer => _parent;

        public IEnumerable<DiContainer> ParentContainers => _parent == null ? Enumerable.Empty<DiContainer>() : new[] { _parent };

        /// <summary>
        /// Always false in this stub, so code that skips work while bindings are being validated
        /// never skips it. In Zenject this is true while the container validates its bindings.
        /// </summary>
        public bool IsValidating => false;

        public IEnumerable<BindInfo> AllBindings => _allBindings;

        public DiContainer CreateSubContainer()
        {
            return new DiContainer(this);
        }

        #region Binding

        internal BindInfo StartBinding(IEnumerable<Type> contractTypes)
        {
            var bindInfo = new BindInfo(this);
            bindInfo.ContractTypes.AddRange(contractTypes.Distinct());
            AddBinding(bindInfo);
            return bindInfo;
        }

        private void AddBinding(BindInfo bindInfo)
        {
            lock (SyncRoot)
            {
                _allBindings.Add(bindInfo);
                foreach (var contractType in bindInfo.ContractTypes)
                {
                    if (!_bindings.TryGetValue(contractType, out var list))
                    {
                        list = new List<BindInfo>();
                        _bindings[contractType] = list;
                    }
                    list.Add(bindInfo);
                }
            }
        }

        private void RemoveBinding(BindInfo bindInfo, Type contractType)
        {
            if (_bindings.TryGetValue(contractType, out var list))
            {
                list.Remove(bindInfo);
            }
            bindInfo.ContractTypes.Remove(contractType);
            if (bindInfo.ContractTypes.Count == 0)
            {
                _allBindings.Remove(bindInfo);
            }
        }

        /// <summary>IfNotBound: drops each contract of the binding that another binding of this container already answers.</summary>
        internal void DropIfAlreadyBound(BindInfo bindInfo)
        {
            lock (SyncRoot)
            {
                foreach (var contractType in bindInfo.ContractTypes.ToList())
                {
                    if (_bindings.TryGetValue(contractType, out var list)
                        && list.Any(b => b != bindInfo && Equals(b.Identifier, bindInfo.Identifier)))
                    {
                        RemoveBinding(bindInfo, contractType);
                    }
                }
            }
        }

        public ConcreteIdBinderGeneric<TContract> Bind<TContract>()
        {
            return new ConcreteIdBinderGeneric<TContract>(StartBinding(new[] { typeof(TContract) }));
        }

        public ConcreteIdBinderNonGeneric Bind<TContract1, TContract2>()
        {
            return Bind(typeof(TContract1), typeof(TContract2));
        }

        public ConcreteIdBinderNonGeneric Bind(params Type[] contractTypes)
        {
            return new ConcreteIdBinderNonGeneric(StartBinding(contractTypes));
        }

        public ConcreteIdBinderGeneric<TContract> Rebind<TContract>()
        {
            Unbind<TContract>();
            return Bind<TContract>();
        }

        public FromBinderNonGeneric BindInterfacesTo<TConcrete>()
        {
            return BindInterfacesTo(typeof(TConcrete));
        }

        public FromBinderNonGeneric BindInterfacesTo(Type concreteType)
        {
            var bindInfo = StartBinding(concreteType.GetInterfaces());
            bindInfo.ConcreteType = concreteType;
            return new FromBinderNonGeneric(bindInfo);
        }

        public FromBinderNonGeneric BindInterfacesAndSelfTo<TConcrete>()
        {
            return BindInterfacesAndSelfTo(typeof(TConcrete));
        }

        public FromBinderNonGeneric BindInterfacesAndSelfTo(Type concreteType)
        {
            var bindInfo = StartBinding(concreteType.GetInterfaces().Concat(new[] { concreteType }));
            bindInfo.ConcreteType = concreteType;
            return new FromBinderNonGeneric(bindInfo);
        }

        public IdScopeConcreteIdArgConditionCopyNonLazyBinder BindInstance<TContract>(TContract instance)
        {
            var bindInfo = StartBinding(new[] { typeof(TContract) });
            var binder = new IdScopeConcreteIdArgConditionCopyNonLazyBinder(bindInfo);
            binder.SetInstance(instance);
            return binder;
        }

        public void BindInstances(params object[] instances)
        {
            foreach (var instance in instances)
            {
                var bindInfo = StartBinding(new[] { instance.GetType() });
                new IdScopeConcreteIdArgConditionCopyNonLazyBinder(bindInfo).SetInstance(instance);
            }
        }

        public bool Unbind<TContract>()
        {
            return UnbindId(typeof(TContract), null);
        }

        public bool Unbind(Type contractType)
        {
            return UnbindId(contractType, null);
        }

        public bool UnbindId<TContract>(object identifier)
        {
            return UnbindId(typeof(TContract), identifier);
        }

        public bool UnbindId(Type contractType, object identifier)
        {
            lock (SyncRoot)
            {
                if (!_bindings.TryGetValue(contractType, out var list))
                {
                    return false;
                }
                var removed = list.Where(b => Equals(b.Identifier, identifier)).ToList();
                foreach (var bindInfo in removed)
                {
                    RemoveBinding(bindInfo, contractType);
                }
                return removed.Count > 0;
            }
        }

        public void UnbindAll()
        {
            lock (SyncRoot)
            {
                _bindings.Clear();
                _allBindings.Clear();
            }
        }

        public bool HasBinding<TContract>()
        {
            return HasBinding(typeof(TContract));
        }

        public bool HasBinding(Type contractType)
        {
            return HasBinding(new InjectContext(this, contractType));
        }

        public bool HasBindingId<TContract>(object identifier)
        {
            return HasBinding(new InjectContext(this, typeof(TContract), identifier, false));
        }

        public bool HasBindingId(Type contractType, object identifier)
        {
            return HasBinding(new InjectContext(this, contractType, identifier, false));
        }

        public bool HasBinding(InjectContext context)
        {
            return FindMatches(context, out _).Count > 0;
        }

        /// <summary>Does nothing: each binding is registered as soon as it is declared.</summary>
        public void FlushBindings()
        {
        }

        public void BindExecutionOrder<T>(int order)
        {
            BindExecutionOrder(typeof(T), order);
        }

        public void BindExecutionOrder(Type type, int order)
        {
            lock (SyncRoot)
            {
                _executionOrders.Add(new KeyValuePair<Type, int>(type, order));
            }
        }

        public void BindInitializableExecutionOrder<T>(int order) where T : IInitializable
        {
            BindExecutionOrder(typeof(T), order);
        }

        public void BindTickableExecutionOrder<T>(int order) where T : ITickable
        {
            BindExecutionOrder(typeof(T), order);
        }

        public void BindLateTickableExecutionOrder<T>(int order) where T : ILateTickable
        {
            BindExecutionOrder(typeof(T), order);
        }

        public void BindFixedTickableExecutionOrder<T>(int order) where T : IFixedTickable
        {
            BindExecutionOrder(typeof(T), order);
        }

        public void BindDisposableExecutionOrder<T>(int order) where T : IDisposable
        {
            BindExecutionOrder(typeof(T), order);
        }

        public void BindLateDisposableExecutionOrder<T>(int order) where T : ILateDisposable
        {
            BindExecutionOrder(typeof(T), order);
        }

        /// <summary>The order bound for the object's type (or a base type/interface of it), 0 when none.</summary>
        internal int GetExecutionOrder(object instance)
        {
            var type = instance.GetType();
            for (var c = this; c != null; c = c._parent)
            {
                foreach (var pair in c._executionOrders)
                {
                    if (pair.Key.IsAssignableFrom(type))
                    {
                        return pair.Value;
                    }
                }
            }
            return 0;
        }

        #endregion

        #region Resolving

        private IEnumerable<DiContainer> ContainersFor(InjectSources source)
        {
            switch (source)
            {
                case InjectSources.Local:
                    yield return this;
                    break;
                case InjectSources.Parent:
                    if (_parent != null)
                    {
                        yield return _parent;
                    }
                    break;
                case InjectSources.AnyParent:
                    for (var c = _parent; c != null; c = c._parent)
                    {
                        yield return c;
                    }
                    break;
                default:
                    for (var c = this; c != null; c = c._parent)
                    {
                        yield return c;
                    }
                    break;
            }
        }

        /// <summary>One source of instances: a binding and, for To(a, b, ...), one of its concrete types.</summary>
        private struct ProviderRef
        {
            public BindInfo Info;
            public Type ProviderType;

            public object GetInstance(InjectContext context)
            {
                return Info.GetInstance(context, context.MemberType, ProviderType);
            }
        }

        private static IEnumerable<ProviderRef> Expand(IEnumerable<BindInfo> bindings)
        {
            return bindings.SelectMany(b => b.ProviderTypes.Select(t => new ProviderRef { Info = b, ProviderType = t }));
        }

        /// <summary>The matching sources of the nearest container (this one first, then its parents) that has any.</summary>
        private List<ProviderRef> FindMatches(InjectContext context, out DiContainer owner)
        {
            lock (SyncRoot)
            {
                foreach (var container in ContainersFor(context.SourceType))
                {
                    if (container._bindings.TryGetValue(context.MemberType, out var list))
                    {
                        var matches = Expand(list.Where(b => b.Matches(context, true)).ToList()).ToList();
                        if (matches.Count > 0)
                        {
                            owner = container;
                            return matches;
                        }
                    }
                }
                owner = null;
                return new List<ProviderRef>();
            }
        }

        private List<ProviderRef> FindAllMatches(InjectContext context)
        {
            lock (SyncRoot)
            {
                var result = new List<ProviderRef>();
                foreach (var container in ContainersFor(context.SourceType))
                {
                    if (container._bindings.TryGetValue(context.MemberType, out var list))
                    {
                        result.AddRange(Expand(list.Where(b => b.Matches(context, true)).ToList()));
                    }
                }
                return result;
            }
        }

        public TContract Resolve<TContract>()
        {
            return (TContract)Resolve(typeof(TContract));
        }

        public object Resolve(Type contractType)
        {
            return Resolve(new InjectContext(this, contractType));
        }

        public TContract ResolveId<TContract>(object identifier)
        {
            return (TContract)ResolveId(typeof(TContract), identifier);
        }

        public object ResolveId(Type contractType, object identifier)
        {
            return Resolve(new InjectContext(this, contractType, identifier, false));
        }

        public TContract TryResolve<TContract>() where TContract : class
        {
            return (TContract)TryResolve(typeof(TContract));
        }

        public object TryResolve(Type contractType)
        {
            return Resolve(new InjectContext(this, contractType, null, true));
        }

        public TContract TryResolveId<TContract>(object identifier) where TContract : class
        {
            return (TContract)Resolve(new InjectContext(this, typeof(TContract), identifier, true));
        }

        public object TryResolveId(Type contractType, object identifier)
        {
            return Resolve(new InjectContext(this, contractType, identifier, true));
        }

        public object Resolve(InjectContext context)
        {
            if (context.Container == null)
            {
                context.Container = this;
            }
            if (TryResolveCore(context, out var value))
            {
                return value;
            }
            if (context.Optional)
            {
                return context.HasFallBackValue ? context.FallBackValue : DefaultOf(context.MemberType);
            }
            throw new ZenjectException(DescribeMissing(context));
        }

        private bool TryResolveCore(InjectContext context, out object value)
        {
            lock (SyncRoot)
            {
                var matches = FindMatches(context, out _);
                if (matches.Count > 1)
                {
                    // Several matches: the one binding with a condition wins over unconditional ones.
                    var conditional = matches.Where(p => p.Info.Condition != null).ToList();
                    if (conditional.Count != 1)
                    {
                        throw new ZenjectException($"Found multiple matches when only one was expected for type '{context.MemberType}'"
                            + (context.ObjectType != null ? $" while building object with type '{context.ObjectType}'" : ""));
                    }
                    matches = conditional;
                }
                if (matches.Count == 1)
                {
                    value = matches[0].GetInstance(context);
                    return true;
                }
                return TryResolveSpecial(context, out value);
            }
        }

        /// <summary>What every container supplies without a binding: itself, LazyInject&lt;T&gt; and lists of all T.</summary>
        private bool TryResolveSpecial(InjectContext context, out object value)
        {
            var type = context.MemberType;
            if (type == typeof(DiContainer) && context.Identifier == null)
            {
                value = this;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(LazyInject<>) && context.Identifier == null)
            {
                var inner = context.Clone();
                inner.MemberType = type.GetGenericArguments()[0];
                inner.Container = this;
                value = Activator.CreateInstance(type, this, inner);
                return true;
            }
            var elementType = GetListElementType(type);
            if (elementType != null)
            {
                var inner = context.Clone();
                inner.MemberType = elementType;
                var items = ResolveAllCore(inner);
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(elementType, items.Count);
                    for (var i = 0; i < items.Count; i++)
                    {
                        array.SetValue(items[i], i);
                    }
                    value = array;
                }
                else
                {
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                    foreach (var item in items)
                    {
                        list.Add(item);
                    }
                    value = list;
                }
                return true;
            }
            value = null;
            return false;
        }

        private static Type GetListElementType(Type type)
        {
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                return type.GetElementType();
            }
            if (!type.IsGenericType)
            {
                return null;
            }
            var definition = type.GetGenericTypeDefinition();
            if (definition == typeof(List<>) || definition == typeof(IList<>) || definition == typeof(IEnumerable<>)
                || definition == typeof(IReadOnlyList<>) || definition == typeof(IReadOnlyCollection<>) || definition == typeof(ICollection<>))
            {
                return type.GetGenericArguments()[0];
            }
            return null;
        }

        private static string DescribeMissing(InjectContext context)
        {
            var message = $"Unable to resolve '{context.MemberType}'";
            if (context.Identifier != null)
            {
                message += $" with ID '{context.Identifier}'";
            }
            if (context.ObjectType != null)
            {
                message += $" while building object with type '{context.ObjectType}'";
            }
            return message + ".";
        }

        internal static object DefaultOf(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        public List<TContract> ResolveAll<TContract>()
        {
            return ResolveAllCore(new InjectContext(this, typeof(TContract))).Cast<TContract>().ToList();
        }

        public IList ResolveAll(Type contractType)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(contractType));
            foreach (var item in ResolveAllCore(new InjectContext(this, contractType)))
            {
                list.Add(item);
            }
            return list;
        }

        public List<TContract> ResolveIdAll<TContract>(object identifier)
        {
            return ResolveAllCore(new InjectContext(this, typeof(TContract), identifier, false)).Cast<TContract>().ToList();
        }

        internal List<TContract> ResolveAllLocal<TContract>()
        {
            var context = new InjectContext(this, typeof(TContract)) { SourceType = InjectSources.Local };
            return ResolveAllCore(context).Cast<TContract>().ToList();
        }

        private List<object> ResolveAllCore(InjectContext context)
        {
            lock (SyncRoot)
            {
                return FindAllMatches(context).Select(p => p.GetInstance(context)).ToList();
            }
        }

        public Type ResolveType<TContract>()
        {
            return ResolveType(typeof(TContract));
        }

        public Type ResolveType(Type contractType)
        {
            var context = new InjectContext(this, contractType);
            var matches = FindMatches(context, out _);
            if (matches.Count == 0)
            {
                throw new ZenjectException(DescribeMissing(context));
            }
            return matches[0].Info.GetConcreteType(contractType, matches[0].ProviderType);
        }

        #endregion

        #region Instantiating and injecting

        public T Instantiate<T>()
        {
            return (T)InstantiateExplicit(typeof(T), new List<TypeValuePair>(), null);
        }

        public T Instantiate<T>(IEnumerable<object> extraArgs)
        {
            return (T)InstantiateExplicit(typeof(T), ToArgs(extraArgs), null);
        }

        public object Instantiate(Type concreteType)
        {
            return InstantiateExplicit(concreteType, new List<TypeValuePair>(), null);
        }

        public object Instantiate(Type concreteType, IEnumerable<object> extraArgs)
        {
            return InstantiateExplicit(concreteType, ToArgs(extraArgs), null);
        }

        /// <summary>Untyped extra arguments are matched by their runtime type; a null one fills a parameter nothing else can.</summary>
        internal static List<TypeValuePair> ToArgs(IEnumerable<object> extraArgs)
        {
            // A null argument is kept here with no type, and it later fills a reference parameter
            // that nothing else answers. Zenject refuses null values in an untyped argument list
            // because it cannot tell their type.
            return (extraArgs ?? Enumerable.Empty<object>()).Select(a => new TypeValuePair(a?.GetType(), a)).ToList();
        }

        public object InstantiateExplicit(Type concreteType, List<TypeValuePair> extraArgs)
        {
            return InstantiateExplicit(concreteType, extraArgs, null);
        }

        /// <param name="constructed">Called with the new object before its members are injected, so a
        /// cached binding can hand it to a member that asks for it again (a cycle through fields or
        /// inject methods is allowed; one through constructors is not).</param>
        internal object InstantiateExplicit(Type concreteType, List<TypeValuePair> extraArgs, InjectContext parentContext, Action<object> constructed = null)
        {
            if (concreteType.IsAbstract || concreteType.IsInterface)
            {
                throw new ZenjectException($"Cannot instantiate abstract type or interface '{concreteType}'"
                    + (parentContext?.ObjectType != null ? $" while building '{parentContext.ObjectType}'" : ""));
            }
            if (concreteType.ContainsGenericParameters)
            {
                throw new ZenjectException($"Cannot instantiate open generic type '{concreteType}'");
            }
            var special = InstantiateEngineObject(concreteType, extraArgs);
            if (special != null)
            {
                return special;
            }

            lock (SyncRoot)
            {
                var info = TypeInjectInfo.Get(concreteType);
                var remaining = new List<TypeValuePair>(extraArgs ?? new List<TypeValuePair>());
                object instance;
                if (info.Constructor != null)
                {
                    var values = info.ConstructorParameters.Select(p => ResolveInjectable(p, concreteType, null, remaining, parentContext, out _)).ToArray();
                    try
                    {
                        instance = info.Constructor.Invoke(values);
                    }
                    catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
                    {
                        // The constructor's own exception is rethrown unwrapped, keeping its
                        // stack. Zenject instead wraps it in a ZenjectException that names the
                        // type being built.
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        throw;
                    }
                }
                else
                {
                    instance = Activator.CreateInstance(concreteType);
                }
                constructed?.Invoke(instance);
                // Extra arguments that no constructor parameter, member or inject method took are
                // dropped without notice here. Zenject throws when extra arguments are left
                // unused.
                InjectMembers(instance, info, remaining, parentContext);
                return instance;
            }
        }

        public void Inject(object injectable)
        {
            InjectExplicit(injectable, new List<TypeValuePair>());
        }

        public void Inject(object injectable, IEnumerable<object> extraArgs)
        {
            InjectExplicit(injectable, ToArgs(extraArgs));
        }

        public void InjectExplicit(object injectable, List<TypeValuePair> extraArgs)
        {
            lock (SyncRoot)
            {
                _pendingInject.Remove(injectable);
                InjectMembers(injectable, TypeInjectInfo.Get(injectable.GetType()), new List<TypeValuePair>(extraArgs), null);
            }
        }

        private void InjectMembers(object instance, TypeInjectInfo info, List<TypeValuePair> remaining, InjectContext parentContext)
        {
            var type = instance.GetType();
            foreach (var member in info.Members)
            {
                var value = ResolveInjectable(member, type, instance, remaining, parentContext, out var found);
                if (found)
                {
                    member.Setter(instance, value);
                }
            }
            foreach (var method in info.Methods)
            {
                var values = method.Parameters.Select(p => ResolveInjectable(p, type, instance, remaining, parentContext, out _)).ToArray();
                try
                {
                    method.Method.Invoke(instance, values);
                }
                catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }
        }

        private object ResolveInjectable(InjectableInfo injectable, Type objectType, object instance, List<TypeValuePair> remaining,
            InjectContext parentContext, out bool found)
        {
            found = true;
            // Extra arguments are matched by type alone (an [Inject(Id = ...)] parameter takes one too).
            for (var i = 0; i < remaining.Count; i++)
            {
                if (remaining[i].Type != null && injectable.MemberType.IsAssignableFrom(remaining[i].Type))
                {
                    var arg = remaining[i];
                    remaining.RemoveAt(i);
                    return arg.Value;
                }
            }

            var context = new InjectContext(this, injectable.MemberType, injectable.Identifier, injectable.Optional)
            {
                SourceType = injectable.Source,
                ObjectType = objectType,
                ObjectInstance = instance,
                MemberName = injectable.MemberName,
                ParentContext = parentContext,
            };
            if (TryResolveCore(context, out var value))
            {
                return value;
            }

            var nullArg = remaining.FindIndex(a => a.Type == null);
            if (nullArg >= 0 && !injectable.MemberType.IsValueType)
            {
                remaining.RemoveAt(nullArg);
                return null;
            }
            if (injectable.Optional)
            {
                found = injectable.HasDefaultValue;
                return injectable.HasDefaultValue ? injectable.DefaultValue : DefaultOf(injectable.MemberType);
            }
            throw new ZenjectException(DescribeMissing(context));
        }

        /// <summary>The object is injected when the container starts (ResolveRoots) or when it is first resolved, whichever is first.</summary>
        public void QueueForInject(object instance)
        {
            lock (SyncRoot)
            {
                if (_pendingInject.Add(instance))
                {
                    _injectQueue.Add(instance);
                }
            }
        }

        internal void InjectIfPending(object instance)
        {
            if (instance == null)
            {
                return;
            }
            for (var c = this; c != null; c = c._parent)
            {
                if (c._pendingInject.Remove(instance))
                {
                    c.InjectMembers(instance, TypeInjectInfo.Get(instance.GetType()), new List<TypeValuePair>(), null);
                    return;
                }
            }
        }

        public void FlushInjectQueue()
        {
            lock (SyncRoot)
            {
                while (_injectQueue.Count > 0)
                {
                    var instance = _injectQueue[0];
                    _injectQueue.RemoveAt(0);
                    InjectIfPending(instance);
                }
            }
        }

        /// <summary>Injects the queued instances and builds every NonLazy binding once (done by the context after installing).</summary>
        public void ResolveRoots()
        {
            lock (SyncRoot)
            {
                FlushInjectQueue();
                if (_rootsResolved)
                {
                    return;
                }
                _rootsResolved = true;
                foreach (var bindInfo in _allBindings.ToList())
                {
                    if (bindInfo.NonLazy && bindInfo.ContractTypes.Count > 0)
                    {
                        var contractType = bindInfo.ContractTypes[bindInfo.ContractTypes.Count - 1];
                        foreach (var providerType in bindInfo.ProviderTypes)
                        {
                            bindInfo.GetInstance(new InjectContext(this, contractType, bindInfo.Identifier, false), contractType, providerType);
                        }
                    }
                }
                FlushInjectQueue();
            }
        }

        internal static bool NeedsInjection(object instance)
        {
            if (instance == null)
            {
                return false;
            }
            var type = instance.GetType();
            return !(type.IsPrimitive || type.IsEnum || type.IsValueType || instance is string || instance is Type || instance is Delegate);
        }

        #endregion
    }
}
