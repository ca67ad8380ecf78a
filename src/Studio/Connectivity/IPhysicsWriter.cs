/*
 * Writes an object as text into a StringBuilder or as binary, for the types listed in
 * WritableTypes.
 */
using System;
using System.IO;
using System.Text;


namespace Studio.Connectivity
{
    public interface IPhysicsWriter
    {
        Type[] WritableTypes { get; }

        void WriteToString(object obj, StringBuilder sb);
        void WriteToBinary(object obj, BinaryWriter bw);
    }
}
