// Stand-in for Zenject (outside library), written from the program's calls: the signal bus.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenject
{
    public enum SignalMissingHandlerResponses
    {
        Ignore,
        Throw,
        Warn,
    }

    /// <summary>A declared signal type with its subscriptions (kept in the container that declared it).</summary>
    public class SignalDeclaration
    {
        internal readonly List<KeyValuePair<object, Action<object>>> Subscriptions = new List<KeyValuePair<object, Action<object>>>();

        internal SignalDeclaration(Type signalType)
        {
            SignalType = signalType;
        }

        public Type SignalType { get; }

        internal SignalMissingHandlerResponses MissingHandlerResponse { get; set; } = SignalMissingHandlerResponses.Ignore;

        internal bool FireToInterfaces { get; set; }
    }

    public class DeclareSignalRequireHandlerAsyncTickPriorityCopyBinder
    {
        private readonly IEnumerable<SignalDeclaration> _declarations;

        internal DeclareSignalRequireHandlerAsyncTickPriorityCopyBinder(IEnumerable<SignalDeclaration> declarations)
        {
            _declarations = declarations.ToList();
        }

        /// <summary>Firing with no subscriber is fine (the default).</summary>
        public DeclareSignalRequireHandlerAsyncTickPriorityCopyBinder OptionalSubscriber()
        {
            return Set(SignalMissingHandlerResponses.Ignore);
        }

        /// <summary>Firing with no subscriber logs a warning.</summary>
        public DeclareSignalRequireHandlerAsyncTickPriorityCopyBinder OptionalSubscriberWithWarning()
        {
            return Set(SignalMissingHandlerResponses.Warn);
        }

        /// <summary>Firing with no subscriber throws.</summary>
        public DeclareSignalRequireHandlerAsyncTickPriorityCopyBinder RequireSubscriber()
        {
            return Set(SignalMissingHandlerResponses.Throw);
        }

        /// <summary>Subscribers always run inside Fire here.</summary>
        public DeclareSignalRequireHandlerAsyncTickPriorityCopyBinder RunSync()
        {
            return this;
        }

        private DeclareSignalRequireHandlerAsyncTickPriorityCopyBinder Set(SignalMissingHandlerResponses response)
        {
            foreach (var declaration in _declarations)
            {
                declaration.MissingHandlerResponse = response;
            }
            return this;
        }
    }

    public static class SignalExtensions
    {
        /// <summary>Declares a signal type in this container; its SignalBus (or a child container's) can then fire it.</summary>
        public static DeclareSignalRequireHandlerAsyncTickPriorityCopyBinder DeclareSignal<TSignal>(this DiContainer container)
        {
            return container.DeclareSignal(typeof(TSignal));
        }

        public static DeclareSignalRequireHandlerAsyncTickPriorityCopyBinder DeclareSignal(this DiContainer container, Type signalType)
        {
            return new DeclareSignalRequireHandlerAsyncTickPriorityCopyBinder(new[] { Declare(container, signalType) });
        }

        /// <summary>Declares the signal and each interface it implements; firing it also reaches the interface subscribers.</summary>
        public static DeclareSignalRequireHandlerAsyncTickPriorityCopyBinder DeclareSignalWithInterfaces<TSignal>(this DiContainer container)
        {
            var declaration = Declare(container, typeof(TSignal));
            declaration.FireToInterfaces = true;
            var declarations = new List<SignalDeclaration> { declaration };
            declarations.AddRange(typeof(TSignal).GetInterfaces().Select(i => Declare(container, i)));
            return new DeclareSignalRequireHandlerAsyncTickPriorityCopyBinder(declarations);
        }

        private static SignalDeclaration Declare(DiContainer container, Type signalType)
        {
            lock (container.SyncRoot)
            {
                if (container.SignalDeclarations.ContainsKey(signalType))
                {
                    throw new ZenjectException($"Found multiple declarations for signal type '{signalType}'");
                }
                var declaration = new SignalDeclaration(signalType);
                container.SignalDeclarations[signalType] = declaration;
                // Signals declared in a container are fired through that container's own bus, which
                // passes undeclared ones to the parent's bus.
                if (!container.HasBinding(new InjectContext(container, typeof(SignalBus)) { SourceType = InjectSources.Local }))
                {
                    // In this stub, the first declaration binds a SignalBus when the container has
                    // none of its own. In Zenject, DeclareSignal does not bind the bus itself;
                    // SignalBusInstaller must have been installed for a SignalBus to exist.
                    container.Bind<SignalBus>().AsSingle();
                }
                return declaration;
            }
        }
    }

    /// <summary>SignalBusInstaller.Install(container) makes a SignalBus available in that container (once).</summary>
    public class SignalBusInstaller : Installer<SignalBusInstaller>
    {
        public override void InstallBindings()
        {
            Container.Bind<SignalBus>().AsSingle().IfNotBound();
        }
    }

    /// <summary>
    /// Fires declared signals to their subscribers, synchronously, in subscription order. A signal
    /// declared in a parent container is handled by the parent's bus.
    /// </summary>
    public class SignalBus
    {
        private readonly DiContainer _container;
        private readonly SignalBus _parentBus;

        public SignalBus(DiContainer container, [InjectOptional(Source = InjectSources.AnyParent)] SignalBus parentBus)
        {
            _container = container;
            _parentBus = parentBus;
        }

        public SignalBus ParentBus => _parentBus;

        public int NumSubscribers
        {
            get
            {
                lock (_container.SyncRoot)
                {
                    return _container.SignalDeclarations.Values.Sum(d => d.Subscriptions.Count);
                }
            }
        }

        private SignalDeclaration GetDeclaration(Type signalType)
        {
            if (_container.SignalDeclarations.TryGetValue(signalType, out var declaration))
            {
                return declaration;
            }
            return _parentBus?.GetDeclaration(signalType);
        }

        public bool IsSignalDeclared<TSignal>()
        {
            return IsSignalDeclared(typeof(TSignal));
        }

        public bool IsSignalDeclared(Type signalType)
        {
            lock (_container.SyncRoot)
            {
                return GetDeclaration(signalType) != null;
            }
        }

        public void Fire<TSignal>()
        {
            FireCore(typeof(TSignal), null, true, true);
        }

        public void Fire<TSignal>(TSignal signal)
        {
            FireCore(signal != null ? signal.GetType() : typeof(TSignal), signal, false, true);
        }

        public void Fire(object signal)
        {
            FireCore(signal.GetType(), signal, false, true);
        }

        public void TryFire<TSignal>()
        {
            FireCore(typeof(TSignal), null, true, false);
        }

        public void TryFire<TSignal>(TSignal signal)
        {
            FireCore(signal != null ? signal.GetType() : typeof(TSignal), signal, false, false);
        }

        public void TryFire(object signal)
        {
            FireCore(signal.GetType(), signal, false, false);
        }

        private void FireCore(Type signalType, object signal, bool createSignal, bool requireDeclaration)
        {
            List<Action<object>> callbacks;
            lock (_container.SyncRoot)
            {
                var declaration = GetDeclaration(signalType);
                if (declaration == null)
                {
                    if (requireDeclaration)
                    {
                        throw new ZenjectException($"Fired undeclared signal '{signalType}'!");
                    }
                    return;
                }

                var declarations = new List<SignalDeclaration> { declaration };
                if (declaration.FireToInterfaces)
                {
                    declarations.AddRange(signalType.GetInterfaces().Select(GetDeclaration).Where(d => d != null));
                }

                // A copy, so handlers may subscribe or unsubscribe while the signal is being fired.
                callbacks = declarations.SelectMany(d => d.Subscriptions).Select(s => s.Value).ToList();
                if (callbacks.Count == 0)
                {
                    if (declaration.MissingHandlerResponse == SignalMissingHandlerResponses.Throw)
                    {
                        throw new ZenjectException($"Fired signal '{signalType}' but no subscriptions found!  Signal requires at least one subscriber.");
                    }
                    if (declaration.MissingHandlerResponse == SignalMissingHandlerResponses.Warn)
                    {
                        // This stub writes the warning to standard error. Zenject logs it through
                        // its own logger, which writes to the Unity console.
                        Console.Error.WriteLine($"Fired signal '{signalType}' but no subscriptions found!");
                    }
                }
            }

            if (createSignal && signal == null && callbacks.Count > 0)
            {
                signal = Activator.CreateInstance(signalType);
            }
            foreach (var callback in callbacks)
            {
                callback(signal);
            }
        }

        public void Subscribe<TSignal>(Action callback)
        {
            SubscribeCore(typeof(TSignal), callback, s => callback());
        }

        public void Subscribe<TSignal>(Action<TSignal> callback)
        {
            SubscribeCore(typeof(TSignal), callback, s => callback((TSignal)s));
        }

        public void Subscribe(Type signalType, Action<object> callback)
        {
            SubscribeCore(signalType, callback, callback);
        }

        public void Unsubscribe<TSignal>(Action callback)
        {
            UnsubscribeCore(typeof(TSignal), callback, true);
        }

        public void Unsubscribe<TSignal>(Action<TSignal> callback)
        {
            UnsubscribeCore(typeof(TSignal), callback, true);
        }

        public void Unsubscribe(Type signalType, Action<object> callback)
        {
            UnsubscribeCore(signalType, callback, true);
        }

        public void TryUnsubscribe<TSignal>(Action callback)
        {
            UnsubscribeCore(typeof(TSignal), callback, false);
        }

        public void TryUnsubscribe<TSignal>(Action<TSignal> callback)
        {
            UnsubscribeCore(typeof(TSignal), callback, false);
        }

        public void TryUnsubscribe(Type signalType, Action<object> callback)
        {
            UnsubscribeCore(signalType, callback, false);
        }

        private void SubscribeCore(Type signalType, object key, Action<object> invoke)
        {
            lock (_container.SyncRoot)
            {
                var declaration = GetDeclaration(signalType);
                if (declaration == null)
                {
                    throw new ZenjectException($"Tried subscribing to undeclared signal '{signalType}'!");
                }
                if (declaration.Subscriptions.Any(s => Equals(s.Key, key)))
                {
                    throw new ZenjectException($"Tried subscribing to the same signal '{signalType}' with the same callback twice");
                }
                declaration.Subscriptions.Add(new KeyValuePair<object, Action<object>>(key, invoke));
            }
        }

        private void UnsubscribeCore(Type signalType, object key, bool throwIfMissing)
        {
            lock (_container.SyncRoot)
            {
                var declaration = GetDeclaration(signalType);
                var index = declaration == null ? -1 : declaration.Subscriptions.FindIndex(s => Equals(s.Key, key));
                if (index < 0)
                {
                    if (throwIfMissing)
                    {
                        throw new ZenjectException($"Called unsubscribe for signal '{signalType}' but could not find corresponding subscribe.");
                    }
                    return;
                }
                declaration.Subscriptions.RemoveAt(index);
            }
        }
    }
}
