using UnityEngine.Pool;

namespace Studio.UI.Animation
{
    /// <summary>
    /// A tween that uses an object pool for reusing previously created instances.
    /// </summary>
    public abstract class PooledTween<TSelf> : Tween where TSelf : PooledTween<TSelf>, new()
    {
        /// <summary>
        /// One pool per concrete tween type, shared across all uses of that type.
        /// </summary>
        private static ObjectPool<TSelf> Pool { get; } = new ObjectPool<TSelf>(() => new TSelf());

        /// <summary>
        /// Creates a new instance of <see cref="TSelf"/>.
        /// </summary>
        protected static TSelf Create()
        {
            var tween = Pool.Get();
            // State is cleared on reuse rather than on release, so a disposed tween keeps its
            // fields until it is reused.
            tween.ClearState();
            return tween;
        }

        public override void Dispose()
        {
            base.Dispose();
            // The instance may be handed out again, so nothing may use it after Dispose.
            Pool.Release((TSelf) this);
        }
    }
}
