/*
 * Maps each writable type to the IPhysicsWriter that handles it. The injection container fills the
 * map through InjectWriters, and the generic methods let callers add or remove single entries.
 * Lookups by Type or by generic argument return null or false when no writer is registered. The
 * dictionary is created in InjectWriters, so that method must run before any other call.
 */
using System;
using System.Collections.Generic;
using Studio.Common;
using Zenject;


namespace Studio.Connectivity
{
    public class PhysicsWriterMap
    {
        private Dictionary<Type, IPhysicsWriter> _physicsWritersMap;        

        [Inject]
        public void InjectWriters(List<IPhysicsWriter> writerList)
        {
            // The capacity is only an initial size, and the dictionary grows when writers list
            // several types.
            _physicsWritersMap = new (writerList.Count);
            
            for (int i = 0; i < writerList.Count; ++i)
            {
                var writer = writerList[i];
                var types = writer.WritableTypes;
                foreach (var type in types)
                {
                    // This uses indexer assignment rather than Add, so when two writers list the
                    // same type the later one in the list wins instead of throwing.
                    _physicsWritersMap[type] = writer;
                }
            }
        }

        public void RegisterPhysicsWriter<T>(IPhysicsWriter writer)
        {
            // Replaces any writer already mapped to T.
            _physicsWritersMap[typeof(T)] = writer;
        }

        public void DeregisterPhysicsWriter<T>()
        {
            _physicsWritersMap.Remove(typeof(T));
        }
        
        public IPhysicsWriter GetPhysicsWriter(Type type)
        {
            // Returns null when no writer is registered, because TryGetValue sets the out value to
            // default on a miss.
            _physicsWritersMap.TryGetValue(type, out var writer);
            return writer;
        }
        
        public IPhysicsWriter GetPhysicsWriter<T>()
        {
            _physicsWritersMap.TryGetValue(typeof(T), out var writer);
            return writer;
        }
        
        public bool TryGetWriter(Type type, out IPhysicsWriter writer)
        {
            return _physicsWritersMap.TryGetValue(type, out writer);
        }

        public bool TryGetWriter<T>(out IPhysicsWriter writer)
        {
            return _physicsWritersMap.TryGetValue(typeof(T), out writer);
        }
    }
}
