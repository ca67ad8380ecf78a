/*
 * Keeps loaded connectivity files by model id and returns each file's connectivity list, or null
 * when no file is loaded for that id.
 */
using System.Collections.Generic;

namespace Studio.Connectivity
{
    public class ConnectivityDatabase : PhysicsBaseDatabase<IConnectivity, ConnectivityFile>
    {
        public ConnectivityDatabase(PhysicsFileReaderQueue readerQueue) : base(readerQueue)
        {
        }

        protected override List<IConnectivity> GetListFromFile(ConnectivityFile file)
        {
            return file?.ConnectivityList;
        }
    }
}
