/*
 * Writes a ConnectivityFile as text or binary. For each item it looks up the writer registered in
 * PhysicsWriterMap for the item's runtime type and delegates to it. Anything other than a
 * ConnectivityFile is ignored, items with no writer are left out, and no per-record id is emitted
 * here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Studio.Connectivity
{
    public class ConnectivityFileWriter : IPhysicsWriter
    {
        private readonly PhysicsWriterMap _writerMap;

        public Type[] WritableTypes => s_WritableTypes;

        /// <summary>
        /// Instance array behind WritableTypes; ConnectivityFile is the only type this writer
        /// claims.
        /// </summary>
        protected readonly Type[] s_WritableTypes = { typeof(ConnectivityFile) };

        public ConnectivityFileWriter(PhysicsWriterMap writerMap)
        {
            _writerMap = writerMap;
        }

        public void WriteToString(object obj, StringBuilder sb)
        {
            if (!(obj is ConnectivityFile connectFile))
            {
                return;
            }

            List<IConnectivity> connectivityList = connectFile.ConnectivityList;
            for (int i = 0; i < connectivityList.Count; i++)
            {
                var connect = connectivityList[i];

                // The key is the concrete runtime type, such as Axle or Stud, not IConnectivity.
                if (_writerMap.TryGetWriter(connect.GetType(), out var writer))
                {
                    writer.WriteToString(connect, sb);
                }
            }
        }

        public void WriteToBinary(object obj, BinaryWriter bw)
        {
            if (!(obj is ConnectivityFile connectFile))
            {
                return;
            }

            List<IConnectivity> connectivityList = connectFile.ConnectivityList;
            for (int i = 0; i < connectivityList.Count; i++)
            {
                var connect = connectivityList[i];

                if (_writerMap.TryGetWriter(connect.GetType(), out var writer))
                {
                    writer.WriteToBinary(connect, bw);
                }
            }
        }
    }
}
