/*
 * Supplies the IFileSystem instance that the physics database settings expose.
 */
using Studio.Common.IO;

namespace Studio.Connectivity
{
    public interface IPhysicsDatabaseSettings
    {
        IFileSystem FileSystem { get; }
    }
}
