/*
 * Maps integer type codes to collider readers, so a reader can be found from a numeric type code.
 * The map is filled from the injected readers, each stored under its current ColliderType codes
 * and under its legacy V0PhysicalType codes. Both kinds of code are cast to int and share one
 * dictionary. The register and deregister methods change the map at runtime, and lookups report
 * null or false when no reader is registered for a code.
 */
using System.Collections.Generic;

namespace Studio.Connectivity
{
    public class ColliderReaderMap
    {
        private readonly Dictionary<int, IPhysicsReader> _colliderReadersMap;

        public ColliderReaderMap(List<ColliderBaseReader> colliderReaderList)
        {
            // Sized for about two codes per reader; this is only the starting capacity, and the
            // dictionary grows if more codes arrive.
            _colliderReadersMap = new Dictionary<int, IPhysicsReader>(colliderReaderList.Count * 2);
            for (int i = 0; i < colliderReaderList.Count; i++)
            {
                ColliderBaseReader reader = colliderReaderList[i];
                ColliderType[] readableTypes = reader.ReadableColliderTypes;
                for (int j = 0; j < readableTypes.Length; j++)
                {
                    // The indexer overwrites existing entries: when two readers claim the same
                    // code, the later one in the list wins. This also applies when a ColliderType
                    // value and a V0PhysicalType value have the same number.
                    _colliderReadersMap[(int) readableTypes[j]] = reader;
                }

                V0PhysicalType[] oldReadableTypes = reader.OldReadableTypes;
                for (int j = 0; j < oldReadableTypes.Length; j++)
                {
                    _colliderReadersMap[(int) oldReadableTypes[j]] = reader;
                }
            }
        }

        /// <summary>
        /// Replaces any reader already stored under this code.
        /// </summary>
        public void RegisterColliderReader(int colliderTypeInt, IPhysicsReader reader)
        {
            _colliderReadersMap[colliderTypeInt] = reader;
        }

        public void RegisterColliderReader(ColliderType colliderType, IPhysicsReader reader)
        {
            RegisterColliderReader((int)colliderType, reader);
        }

        public void DeregisterColliderReader(int colliderTypeInt)
        {
            _colliderReadersMap.Remove(colliderTypeInt);
        }

        public void DeregisterColliderReader(ColliderType colliderType)
        {
            DeregisterColliderReader((int)colliderType);
        }

        /// <summary>
        /// Returns null when the code is not registered.
        /// </summary>
        public IPhysicsReader GetColliderReader(int colliderTypeInt)
        {
            _colliderReadersMap.TryGetValue(colliderTypeInt, out IPhysicsReader reader);
            return reader;
        }

        public IPhysicsReader GetColliderReader(ColliderType colliderTypeInt)
        {
            return GetColliderReader((int)colliderTypeInt);
        }

        public bool TryGetColliderReader(int colliderTypeInt, out IPhysicsReader reader)
        {
            return _colliderReadersMap.TryGetValue(colliderTypeInt, out reader);
        }
    }
}
