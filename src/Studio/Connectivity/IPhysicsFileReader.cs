/*
 * Reads a whole PhysicsFile from binary or string input and reports failure through its bool
 * result. It also names the type and the physics kind it handles.
 */
using System;


namespace Studio.Connectivity
{
    public interface IPhysicsFileReader
    {
        Type ReadableType { get; }
        PhysicsType ReadableFileType { get; }
        bool TryReadFile(BinaryReaderData readerData, out PhysicsFile physicsFile);
        bool TryReadFile(StringReaderData readerData, out PhysicsFile physicsFile);
    }
}
