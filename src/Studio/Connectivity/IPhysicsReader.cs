/*
 * Reads one physics object from string or binary input and reports failure through its bool
 * result. It lists both the current types and the V0PhysicalType codes it can read.
 */
using System;


namespace Studio.Connectivity
{
    public interface IPhysicsReader
    {
        V0PhysicalType[] OldReadableTypes { get; }
        Type[] ReadableTypes { get; }
        
        bool TryReadString(StringReaderData readerData, out IPhysics physicsObject);
        bool TryReadBinary(BinaryReaderData readerData, out IPhysics physicsObject);
    }
}
