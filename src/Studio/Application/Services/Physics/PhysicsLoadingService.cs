/*
 * Parses physics data by wrapping the input in a reader-data object and passing it to the reader
 * registered for that physics type. Connectivity is read from a binary stream at a version given
 * by the caller. Colliders are read from text lines at version 0. Either method returns null when
 * reading fails.
 */
using Studio.Application.Configuration.Path;
using Studio.Connectivity;

namespace Studio.Application.Services.Physics
{
    public class PhysicsLoadingService : IPhysicsLoadingService
    {
        private readonly PhysicsFileReaderMap _physicsFileReaderMap;

        public PhysicsLoadingService(PhysicsFileReaderMap physicsFileReaderMap)
        {
            _physicsFileReaderMap = physicsFileReaderMap;
        }

        public ConnectivityFile ParseConnectivityFile(System.IO.BinaryReader br, int readerVersion)
        {
            ConnectivityFile connectivityFile = null;
            var reader = new BinaryReaderData(readerVersion, br);
            if (_physicsFileReaderMap.GetPhysicsFileReader(PhysicsType.Connectivity)
                .TryReadFile(reader, out PhysicsFile physicsFile))
            {
                // The as cast also yields null if the reader produced a file of another physics
                // type.
                connectivityFile = physicsFile as ConnectivityFile;
            }

            return connectivityFile;
        }

        public ColliderFile ParseColliderFile(string[] lines)
        {
            ColliderFile colliderFile = null;
            // Text collider input is always read at version 0, unlike the binary connectivity
            // path.
            var reader = new StringReaderData(0, lines);
            if (_physicsFileReaderMap.GetPhysicsFileReader(PhysicsType.Collider)
                .TryReadFile(reader, out PhysicsFile physicsFile))
            {
                colliderFile = physicsFile as ColliderFile;
            }

            return colliderFile;
        }
    }
}
