using System;
using System.Runtime.CompilerServices;

namespace Studio.UI.Animation
{
    /// <summary>
    /// The base type of tween. Supports initialization at a time, advancing at variable speed, and infinite duration
    /// tweens. A tween just represents a single iteration of an animation - if you want it to repeat, combine it with
    /// <see cref="LoopTween"/>.
    /// </summary>
    public abstract class Tween : IDisposable
    {
        /// <summary>
        /// The current time of the tween. Set by subclasses.
        /// </summary>
        public float Time { get; protected set; }
        
        /// <summary>
        /// True if the tween has reached its end.
        /// </summary>
        public virtual bool IsDone => Time >= Duration;

        /// <summary>
        /// The version number of the tween, incremented on Dispose.
        /// </summary>
        public int Version { get; private set; } = 0;
        
        /// <summary>
        /// If true, the tween will automatically signal that it is complete. Usually this is the responsibility of
        /// the user but can be overriden.
        /// </summary>
        public virtual bool AutoDispose { get; set; }

        /// <summary>
        /// Gets the duration of the tween.
        /// </summary>
        public float Duration
        {
            // Composite tweens call InvalidateDuration when a child is added, but a change inside
            // an existing child does not reach the parent cache.
            get
            {
                if (!_isDurationCached)
                {
                    _cachedDuration = CalculateDuration();
                    _isDurationCached = true;
                }

                return _cachedDuration;
            }
        }

        /// <summary>
        /// Signals to the tween that its state should be initialized at a given time. Any required animations between the
        /// current time and the new time should be immediately performed.
        /// </summary>
        /// <param name="time">The time the tween should just be starting at.</param>
        /// <param name="isAtEnd">True if this time implies the animation is complete.</param>
        public abstract void Init(float time, bool isAtEnd);
        
        /// <summary>
        /// Tells the tween to set its internal state to its appropriate position.
        /// </summary>
        /// <param name="time">The time (in seconds) to move the tween to.</param>
        /// <param name="isAtEnd">True if this time implies the animation has reached its desired end state.</param>
        public abstract void SetTime(float time, bool isAtEnd);

        private float _cachedDuration;
        private bool _isDurationCached;

        /// <summary>
        /// Calculates the duration of this tween. Called by <see cref="Duration"/> when it is first accessed and then
        /// ultimately cached. Note that this should not depend on state and should always return the same result.
        /// </summary>
        public abstract float CalculateDuration();
        
        /// <summary>
        /// Dispose this tween. Disposed tweens should not be used.
        /// </summary>
        public virtual void Dispose()
        {
            // Bumping the version invalidates any handle that recorded the old version, since the
            // instance may be reused from a pool.
            Version++;
        }
        
        /// <summary>
        /// Clears any state associated with the tween, e.g. for reusing tween instances.
        /// </summary>
        protected virtual void ClearState()
        {
            Time = 0;
            // A reused instance must recompute its duration, because its children or settings are
            // new.
            _isDurationCached = false;
            _cachedDuration = 0;
        }
        
        /// <summary>
        /// Throws if the version number of the tween has changed.
        /// </summary>
        public void CheckVersion(int version)
        {
            // Callers record Version when they take a handle and pass it here to detect a disposal
            // in between.
            if (Version != version)
            {
                throw new InvalidOperationException("Tween has been disposed.");
            }
        }

        /// <summary>
        /// Forcefully increments the version number.
        /// </summary>
        public void IncrementVersion()
        {
            Version++;
        }

        /// <summary>
        /// Invalidates the duration of the tween, signalling that on its next retrieval it should be recalculated.
        /// </summary>
        public void InvalidateDuration() => _isDurationCached = false;
    }
}
