// Stand-in for Zenject (outside library), written from the program's calls: the life-cycle managers of a context.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenject
{
    internal static class ExecutionOrder
    {
        /// <summary>Sorted by the order bound with Bind...ExecutionOrder (lower first), binding order kept for equal values.</summary>
        internal static List<T> Sort<T>(DiContainer container, IEnumerable<T> items)
        {
            return items.Select((item, index) => new { item, index, order = container.GetExecutionOrder(item) })
                .OrderBy(x => x.order).ThenBy(x => x.index).Select(x => x.item).ToList();
        }
    }

    /// <summary>Calls Initialize on every IInitializable bound in its container, once.</summary>
    public class InitializableManager
    {
        private readonly DiContainer _container;
        private bool _initialized;

        public InitializableManager(DiContainer container)
        {
            _container = container;
        }

        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            foreach (var initializable in ExecutionOrder.Sort(_container, _container.ResolveAllLocal<IInitializable>()))
            {
                initializable.Initialize();
            }
        }
    }

    /// <summary>Ticks every ITickable/ILateTickable/IFixedTickable bound in its container, driven by the context's kernel.</summary>
    public class TickableManager
    {
        private readonly DiContainer _container;
        private readonly List<ITickable> _tickables = new List<ITickable>();
        private readonly List<ILateTickable> _lateTickables = new List<ILateTickable>();
        private readonly List<IFixedTickable> _fixedTickables = new List<IFixedTickable>();
        private bool _initialized;

        public TickableManager(DiContainer container)
        {
            _container = container;
        }

        public bool IsPaused { get; set; }

        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            _tickables.AddRange(ExecutionOrder.Sort(_container, _container.ResolveAllLocal<ITickable>()));
            _lateTickables.AddRange(ExecutionOrder.Sort(_container, _container.ResolveAllLocal<ILateTickable>()));
            _fixedTickables.AddRange(ExecutionOrder.Sort(_container, _container.ResolveAllLocal<IFixedTickable>()));
        }

        public void Add(ITickable tickable)
        {
            _tickables.Add(tickable);
        }

        public void Remove(ITickable tickable)
        {
            _tickables.Remove(tickable);
        }

        public void Update()
        {
            if (IsPaused)
            {
                return;
            }
            foreach (var tickable in _tickables.ToList())
            {
                tickable.Tick();
            }
        }

        public void LateUpdate()
        {
            if (IsPaused)
            {
                return;
            }
            foreach (var tickable in _lateTickables.ToList())
            {
                tickable.LateTick();
            }
        }

        public void FixedUpdate()
        {
            if (IsPaused)
            {
                return;
            }
            foreach (var tickable in _fixedTickables.ToList())
            {
                tickable.FixedTick();
            }
        }
    }

    /// <summary>
    /// Disposes every IDisposable bound in its container (objects taken when the context starts),
    /// then every ILateDisposable, once.
    /// </summary>
    public class DisposableManager
    {
        private readonly DiContainer _container;
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private readonly List<ILateDisposable> _lateDisposables = new List<ILateDisposable>();
        private bool _initialized;
        private bool _disposed;
        private bool _lateDisposed;

        public DisposableManager(DiContainer container)
        {
            _container = container;
        }

        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            _disposables.AddRange(ExecutionOrder.Sort(_container, _container.ResolveAllLocal<IDisposable>()));
            _lateDisposables.AddRange(ExecutionOrder.Sort(_container, _container.ResolveAllLocal<ILateDisposable>()));
        }

        public void Add(IDisposable disposable)
        {
            _disposables.Add(disposable);
        }

        public void Remove(IDisposable disposable)
        {
            _disposables.Remove(disposable);
        }

        /// <summary>
        /// Disposables are disposed in execution order, lowest first, the same order used for
        /// initialization. Zenject's DisposableManager goes through its disposables in the reverse
        /// of that order.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            foreach (var disposable in _disposables)
            {
                disposable.Dispose();
            }
        }

        public void LateDispose()
        {
            if (_lateDisposed)
            {
                return;
            }
            _lateDisposed = true;
            foreach (var disposable in _lateDisposables)
            {
                disposable.LateDispose();
            }
        }
    }
}
