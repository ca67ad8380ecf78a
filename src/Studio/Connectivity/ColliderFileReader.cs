/*
 * Builds a ColliderFile from either a binary stream or whitespace-separated text lines. Each
 * record starts with an integer reader id, which ColliderReaderMap resolves to a per-shape reader
 * that parses the rest of the record. A record is dropped if its id is unknown, its parse fails,
 * or its result is not a ColliderBase. Both methods still return true with whatever was collected.
 */
using System.IO;

namespace Studio.Connectivity
{
    public class ColliderFileReader : IPhysicsFileReader
    {
        private readonly Zenject.IFactory<ColliderFile> _factory;
        private readonly ColliderReaderMap _readerMap;

        public System.Type ReadableType => typeof(ColliderFile);
     
        public PhysicsType ReadableFileType => PhysicsType.Collider;

        public ColliderFileReader(Zenject.IFactory<ColliderFile> factory, ColliderReaderMap readerMap)
        {
            _factory = factory;
            _readerMap = readerMap;
        }

        /// <inheritdoc />
        public bool TryReadFile(BinaryReaderData readerData, out PhysicsFile physicsFile)
        {
            var file = _factory.Create();
            physicsFile = file;

            var colliderList = new System.Collections.Generic.List<ICollider>();

            var br = readerData.BinaryReader;
            // Reads until the stream's end, so the base stream must report Position and Length; an
            // unknown id consumes only its four bytes, and the next four are then read as another
            // id.
            while (br.BaseStream.Position != br.BaseStream.Length)
            {
                var readerId = br.ReadInt32();
                if (!_readerMap.TryGetColliderReader(readerId, out var reader))
                {
                    continue;
                }

                if (!reader.TryReadBinary(readerData, out var colliderObj))
                {
                    continue;
                }

                if (colliderObj is ColliderBase collider)
                {
                    colliderList.Add(collider);
                }
            }

            file.ColliderList = colliderList;

            return true;
        }

        /// <inheritdoc />
        public bool TryReadFile(StringReaderData readerData, out PhysicsFile physicsFile)
        {
            var file = _factory.Create();
            physicsFile = file;

            var colliderList = new System.Collections.Generic.List<ICollider>();

            var strings = readerData.Tokens;
            foreach (var fullString in strings)
            {
                // An empty separator array makes Split break on whitespace, and RemoveEmptyEntries
                // drops runs of spaces, so "3  1 2" gives ["3","1","2"].
                var data = fullString.Split(new char[] { }, System.StringSplitOptions.RemoveEmptyEntries);
                if (data.Length == 0)
                {
                    continue;
                }

                // int.Parse throws if the first token is not an integer, which ends the whole
                // read.
                if (!_readerMap.TryGetColliderReader(int.Parse(data[0]), out var reader))
                {
                    continue;
                }

                // Start index 1 makes the item reader begin after the id token.
                if (!reader.TryReadString(new StringReaderData(0, data, 1), out var colliderObj))
                {
                    continue;
                }

                if (colliderObj is ColliderBase collider)
                {
                    colliderList.Add(collider);
                }
            }

            file.ColliderList = colliderList;

            return true;
        }
    }
}
