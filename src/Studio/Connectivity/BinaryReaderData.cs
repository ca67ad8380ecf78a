/*
 * Pairs a binary reader with the serialization version of the data it reads, so per-item readers
 * can choose the layout that matches that version.
 */
using System.IO;

namespace Studio.Connectivity
{
    public class BinaryReaderData : ISerializationVersionInfo
    {
        public int SerializationVersion { get; }
        public readonly BinaryReader BinaryReader;

        public BinaryReaderData(int serializationVersion, BinaryReader binaryReader)
        {
            SerializationVersion = serializationVersion;
            BinaryReader = binaryReader;
        }
    }
}
