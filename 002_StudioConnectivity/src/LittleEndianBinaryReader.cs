using System;
using System.Buffers.Binary;
using System.IO;

namespace Studio.Connectivity
{
    /// <summary>
    /// Reads the numbers of physics files in little-endian byte order, whatever the byte order of
    /// the machine.
    /// </summary>
    public class LittleEndianBinaryReader : BinaryReader
    {
        public LittleEndianBinaryReader(Stream input) : base(input)
        {
        }

        public override short ReadInt16() => BinaryPrimitives.ReadInt16LittleEndian(ReadExactly(sizeof(short)));

        public override ushort ReadUInt16() => BinaryPrimitives.ReadUInt16LittleEndian(ReadExactly(sizeof(ushort)));

        public override int ReadInt32() => BinaryPrimitives.ReadInt32LittleEndian(ReadExactly(sizeof(int)));

        public override uint ReadUInt32() => BinaryPrimitives.ReadUInt32LittleEndian(ReadExactly(sizeof(uint)));

        public override long ReadInt64() => BinaryPrimitives.ReadInt64LittleEndian(ReadExactly(sizeof(long)));

        public override ulong ReadUInt64() => BinaryPrimitives.ReadUInt64LittleEndian(ReadExactly(sizeof(ulong)));

        public override float ReadSingle() => BinaryPrimitives.ReadSingleLittleEndian(ReadExactly(sizeof(float)));

        public override double ReadDouble() => BinaryPrimitives.ReadDoubleLittleEndian(ReadExactly(sizeof(double)));

        private byte[] ReadExactly(int count)
        {
            var bytes = ReadBytes(count);
            if (bytes.Length < count)
            {
                throw new EndOfStreamException();
            }

            return bytes;
        }
    }
}
