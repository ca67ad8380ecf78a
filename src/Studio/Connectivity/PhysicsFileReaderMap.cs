/*
 * Maps integer file-type codes to physics file readers. The map is filled from the injected
 * readers under each reader's ReadableFileType and can be changed at runtime. Lookups return null
 * or false for unregistered codes, and PhysicsFileReader treats that as a failed read.
 */
using System.Collections.Generic;

namespace Studio.Connectivity
{
    public class PhysicsFileReaderMap
    {
        private readonly Dictionary<int, IPhysicsFileReader> _physicsFileReadersMap;

        public PhysicsFileReaderMap(List<IPhysicsFileReader> fileReaderList)
        {
            _physicsFileReadersMap = new Dictionary<int, IPhysicsFileReader>(fileReaderList.Count);
            for (int i = 0; i < fileReaderList.Count; i++)
            {
                IPhysicsFileReader reader = fileReaderList[i];
                // When two readers report the same ReadableFileType, the later one in the list
                // replaces the earlier one.
                _physicsFileReadersMap[(int) reader.ReadableFileType] = reader;
            }
        }

        /// <summary>
        /// Replaces any reader already stored under this code.
        /// </summary>
        public void RegisterPhysicsFileReader(int fileTypeCode, IPhysicsFileReader reader)
        {
            _physicsFileReadersMap[fileTypeCode] = reader;
        }

        public void DeregisterPhysicsFileReader(int fileTypeCode)
        {
            _physicsFileReadersMap.Remove(fileTypeCode);
        }

        public IPhysicsFileReader GetPhysicsFileReader(int fileTypeCode)
        {
            // Returns null when the code is not registered.
            _physicsFileReadersMap.TryGetValue(fileTypeCode, out IPhysicsFileReader reader);
            return reader;
        }

        public IPhysicsFileReader GetPhysicsFileReader(PhysicsType fileTypeCode)
        {
            return GetPhysicsFileReader((int) fileTypeCode);
        }

        public bool TryGetFileReader(int fileTypeCode, out IPhysicsFileReader reader)
        {
            return _physicsFileReadersMap.TryGetValue(fileTypeCode, out reader);
        }
    }
}
