/*
 * Holds the file system through which PhysicsFileReaderQueue opens physics files.
 */
using Studio.Common.IO;

namespace Studio.Connectivity
{
    public class PhysicsDatabaseSettings : IPhysicsDatabaseSettings
    {
        public IFileSystem FileSystem { get; }

        public PhysicsDatabaseSettings(IFileSystem fileSystem)
        {
            FileSystem = fileSystem;
        }
    }
}
