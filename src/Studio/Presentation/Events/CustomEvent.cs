/*
 * A self-typed base for pooled events. Each concrete event type gets its own static pool.
 * Instances come from GetPooled and go back through Dispose, and the two-parameter form stores a
 * payload in Value.
 */
using System;
using UnityEngine.Pool;

namespace Studio.Presentation.Events
{
    public class CustomEvent<T> : IDisposable where T : CustomEvent<T>, new()
    {
        private static readonly ObjectPool<T> s_Pool = new(() => new T());
        
        /// <summary>
        /// Fetches a pooled event.
        /// </summary>
        public static T GetPooled()
        {
            return s_Pool.Get();
        }

        /// <summary>
        /// Releases an event.
        /// </summary>
        public void Dispose()
        {
            s_Pool.Release((T)this);
        }
    }

    public class CustomEvent<TEvent, TData> : CustomEvent<TEvent> where TEvent : CustomEvent<TEvent, TData>, new()
    {
        /// <summary>
        /// Fetches a pooled event.
        /// </summary>
        public static TEvent GetPooled(TData data)
        {
            TEvent evt = GetPooled();
            // Value is overwritten on every fetch through this overload. The parameterless
            // GetPooled leaves the value from the instance's previous use.
            evt.Value = data;
            
            return evt;
        }
        
        public TData Value { get; private set; }
    }
}
