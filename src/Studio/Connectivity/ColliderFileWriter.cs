/*
 * Serializes a ColliderFile by handing each collider to the writer registered for its runtime type
 * in PhysicsWriterMap, appending text to a StringBuilder or bytes to a BinaryWriter. Objects that
 * are not a ColliderFile are ignored, and colliders with no writer are left out. No reader id is
 * written at this level, so each item writer's output is what ColliderFileReader reads its leading
 * id from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Studio.Connectivity
{
    public class ColliderFileWriter : IPhysicsWriter
    {
        private readonly PhysicsWriterMap _writerMap;

        public Type[] WritableTypes => s_WritableTypes;

        /// <summary>
        /// Instance array behind WritableTypes; ColliderFile is the only type this writer claims.
        /// </summary>
        protected readonly Type[] s_WritableTypes = {typeof(ColliderFile)};

        public ColliderFileWriter(PhysicsWriterMap writerMap)
        {
            _writerMap = writerMap;
        }

        public void WriteToString(object obj, StringBuilder sb)
        {
            if (!(obj is ColliderFile colliderFile))
            {
                return;
            }

            List<ICollider> colliderList = colliderFile.ColliderList;
            for (int i = 0; i < colliderList.Count; i++)
            {
                var collider = colliderList[i];

                // The lookup key is the concrete runtime type, such as ColliderBox, not the
                // ICollider interface.
                if (_writerMap.TryGetWriter(collider.GetType(), out var writer))
                {
                    writer.WriteToString(collider, sb);
                }
            }
        }

        public void WriteToBinary(object obj, BinaryWriter bw)
        {
            if (!(obj is ColliderFile colliderFile))
            {
                return;
            }

            List<ICollider> colliderList = colliderFile.ColliderList;
            for (int i = 0; i < colliderList.Count; i++)
            {
                var collider = colliderList[i];

                if (_writerMap.TryGetWriter(collider.GetType(), out var writer))
                {
                    writer.WriteToBinary(collider, bw);
                }
            }
        }
    }
}
