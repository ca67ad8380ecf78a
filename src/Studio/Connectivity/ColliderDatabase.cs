/*
 * Keeps loaded collider files by model id and returns each file's collider list, or null when no
 * file is loaded.
 */
using System.Collections.Generic;

namespace Studio.Connectivity
{
    public class ColliderDatabase : PhysicsBaseDatabase<ICollider, ColliderFile>
    {
        public ColliderDatabase(PhysicsFileReaderQueue readerQueue) : base(readerQueue)
        {
        }

        protected override List<ICollider> GetListFromFile(ColliderFile file)
        {
            return file?.ColliderList;
        }
    }
}
