/*
 * Limits how many BoxColliders are tracked by grouping them in buckets by volume and, when the
 * limit is reached, destroying whole buckets starting from the smallest volume. Callers use
 * TryAddCollider before they keep a collider and DestroyCollidersInGameObject when they remove
 * one. Both update a shared total and a minimum volume that new colliders must meet. One instance
 * is shared through Instance. FileLoadingSignal and AllFilesClosedSignal clear all tracking
 * without destroying any collider.
 */
using System.Collections.Generic;
using Studio.Application.Signals.FileState;
using UnityEngine;
using Zenject;

namespace Studio.Application.Services
{
    public class ColliderCountMonitoringService : IColliderCountMonitoringService
    {
        #region Constants

        /// <summary>
        /// When the total reaches this count, the next CanAddCollider call dismisses buckets until
        /// at most k_ColliderCountForDismissal remain. When the total falls below
        /// k_ColliderCountForResetMinVolume in DestroyCollider, the volume floor goes back to 0.
        /// </summary>
        private const long k_MaxColliderCount = 220000;
        private const long k_ColliderCountForDismissal = 200000;
        private const long k_ColliderCountForResetMinVolume = 100000;

        #endregion

        #region Static

        private static readonly object s_SyncRoot = new();

        private static ColliderCountMonitoringService s_Instance;

        public static ColliderCountMonitoringService Instance
        {
            get
            {
                // The lock ensures the instance is created only once, even when several threads
                // read Instance at the same time.
                lock (s_SyncRoot)
                {
                    if (s_Instance == null)
                        s_Instance = new();
                }

                return s_Instance;
            }
        }

        #endregion

        #region Variables

        private readonly SignalBus _signalBus;

        /// <summary>
        /// Keys are truncated volumes in ascending order, so the first entry is always the smallest
        /// bucket. Each inner dictionary is used as a set of colliders.
        /// </summary>
        private readonly SortedDictionary<long, Dictionary<BoxCollider, bool>>
            _volumeToCollidersMap;

        /// <summary>
        /// Colliders with a smaller volume are refused. The value stays 0 until a dismissal raises
        /// it.
        /// </summary>
        private long _minColliderVolume;
        private long _totalColliders;

        #endregion

        #region Constructors

        private ColliderCountMonitoringService()
        {
            _volumeToCollidersMap = new();

            Reset();

            _signalBus = ProjectContext.Instance.Container.Resolve<SignalBus>();
            _signalBus.Subscribe<FileLoadingSignal>(Reset);
            _signalBus.Subscribe<AllFilesClosedSignal>(Reset);
        }

        #endregion

        #region Collider

        public bool CanAddCollider(long volume)
        {
            if (volume < _minColliderVolume)
                return false;

            if (_totalColliders >= k_MaxColliderCount)
            {
                // Example: with 220000 colliders, 15000 of volume 1 and 10000 of volume 2, both
                // buckets are dropped, leaving 195000. The floor becomes the next key, so a later
                // collider of volume 2 is refused.
                DismissColliders();

                if (volume < _minColliderVolume)
                    return false;
            }

            return true;
        }

        public bool TryAddCollider(BoxCollider collider)
        {
            var size = collider.size;
            // The cast truncates, so a cube with sides of 0.5 has volume 0.125 and goes into
            // bucket 0.
            var volume = (long)(size.x * size.y * size.z);

            if (!CanAddCollider(volume))
                return false;

            Dictionary<BoxCollider, bool> colliders = null;

            if (!_volumeToCollidersMap.TryGetValue(volume, out colliders))
            {
                colliders = new();
                _volumeToCollidersMap.Add(volume, colliders);
            }

            // Adding the same collider twice throws, because Dictionary.Add rejects a duplicate
            // key.
            colliders.Add(collider, true);

            _totalColliders += 1;
            return true;
        }

        public void DestroyCollidersInGameObject(GameObject go)
        {
            var colliders = go.GetComponents<BoxCollider>();
            var length = colliders.Length;

            for (var i = 0; i < length; ++i)
                DestroyCollider(colliders[i]);
        }

        private void DestroyCollider(BoxCollider collider)
        {
            // The volume is recomputed from the collider's current size. A collider that was
            // resized after it was added is not found, so it is neither destroyed nor counted
            // down.
            var volume = GetVolume(collider);

            Dictionary<BoxCollider, bool> colliders = null;

            if (_volumeToCollidersMap.TryGetValue(volume, out colliders) && colliders.ContainsKey(collider))
            {
                Object.Destroy(collider);
                // A bucket emptied here stays in the map. A later dismissal removes it with a
                // count of zero.
                colliders.Remove(collider);

                _totalColliders -= 1;
            }

            if (_minColliderVolume > 0 && _totalColliders < k_ColliderCountForResetMinVolume)
                _minColliderVolume = 0;
        }

        #endregion

        #region Dismissal

        private void DismissColliders()
        {
            while (_totalColliders > k_ColliderCountForDismissal)
            {
                var enumerator = _volumeToCollidersMap.GetEnumerator();
                enumerator.MoveNext();

                var (volume, colliders) = enumerator.Current;
                _totalColliders -= colliders.Count;

                foreach (var (collider, _) in colliders)
                    Object.DestroyImmediate(collider);

                _volumeToCollidersMap.Remove(volume);
            }

            var it = _volumeToCollidersMap.GetEnumerator();
            it.MoveNext();
            _minColliderVolume = it.Current.Key;
        }

        private long GetVolume(BoxCollider collider)
        {
            return (long)(collider.size.x * collider.size.y * collider.size.z);
        }

        #endregion

        private void Reset()
        {
            _volumeToCollidersMap.Clear();
            _minColliderVolume = 0;
            _totalColliders = 0;
        }
    }
}
