/*
 * Builds a ConnectivityFile from text lines or a binary stream, resolving each record's leading
 * integer id through ConnectivityReaderMap to a per-type reader. Text records are split on
 * whitespace and handed over whole. Binary ids take four or two bytes depending on the
 * serialization version. Unknown ids, failed parses and results that are not Connectivity are
 * skipped, and both methods return true with the collected list.
 */
using System.IO;
using Zenject;

namespace Studio.Connectivity
{
    public class ConnectivityFileReader : IPhysicsFileReader
    {
        private readonly IFactory<ConnectivityFile> _factory;
        private readonly ConnectivityReaderMap _readerMap;

        /// <inheritdoc />
        public System.Type ReadableType => typeof(ConnectivityFile);

        /// <inheritdoc />
        public PhysicsType ReadableFileType => PhysicsType.Connectivity;

        public ConnectivityFileReader(IFactory<ConnectivityFile> factory, ConnectivityReaderMap readersMap)
        {
            _factory = factory;
            _readerMap = readersMap;
        }

        public bool TryReadFile(StringReaderData readerData, out PhysicsFile physicsFile)
        {
            var file = _factory.Create();
            physicsFile = file;

            var connectivityList = new System.Collections.Generic.List<IConnectivity>();

            var strings = readerData.Tokens;
            foreach (var fullString in strings)
            {
                // An empty separator array splits on whitespace and empty entries are dropped, so
                // a blank line gives zero tokens and is skipped.
                var data = fullString.Split(new char[] { }, System.StringSplitOptions.RemoveEmptyEntries);
                if (data.Length == 0)
                {
                    continue;
                }

                // A non-integer first token makes int.Parse throw out of the whole read.
                if (!_readerMap.TryGetConnectivityReader(int.Parse(data[0]), out var reader))
                {
                    continue;
                }

                // Start index 0 leaves the id token in view, so the item reader sees the full
                // record including its id, whereas the collider path starts at 1.
                var onlyFields = new StringReaderData(0, data, 0);
                if (!reader.TryReadString(onlyFields, out var colliderObj))
                {
                    continue;
                }

                if (colliderObj is Connectivity connectivity)
                {
                    connectivityList.Add(connectivity);
                }
            }

            file.ConnectivityList = connectivityList;

            return true;
        }

        public bool TryReadFile(BinaryReaderData readerData, out PhysicsFile physicsFile)
        {
            var file = _factory.Create();
            physicsFile = file;

            var connectivityList = new System.Collections.Generic.List<IConnectivity>();

            var br = readerData.BinaryReader;
            while (br.BaseStream.Position != br.BaseStream.Length)
            {
                // Version 1 and later store the id as Int32 and older data uses Int16, so a
                // version-0 id takes two bytes; a wrong version misaligns every record after it.
                var readerIndex = readerData.SerializationVersion >= 1
                    ? readerData.BinaryReader.ReadInt32()
                    : readerData.BinaryReader.ReadInt16();
                
                if (!_readerMap.TryGetConnectivityReader(readerIndex, out var reader))
                {
                    continue;
                }

                if (!reader.TryReadBinary(readerData, out var colliderObj))
                {
                    continue;
                }

                if (colliderObj is Connectivity connectivity)
                {
                    connectivityList.Add(connectivity);
                }
            }

            file.ConnectivityList = connectivityList;

            return true;
        }
    }
}
