/*
 * Splits extension headers into three parts: a reader that tries to parse a header from binary
 * input, a writer that emits a header for a PhysicsFile, and the parsed header, which acts on a
 * PhysicsFile.
 */
using System.IO;


namespace Studio.Connectivity
{
    public interface IPhysicsFileExtensionHeaderReader
    {
        bool TryReadHeader(BinaryReaderData reader, out IPhysicsFileExtensionHeader header);
    }

    public interface IPhysicsFileExtensionHeaderWriter
    {
        void WriteHeader(PhysicsFile file, BinaryWriter writer);
    }

    public interface IPhysicsFileExtensionHeader
    {
        void ActOnPhysicsFile(PhysicsFile file);
    }
}
