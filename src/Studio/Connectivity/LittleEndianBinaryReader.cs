using System.IO;

namespace Studio.Connectivity
{
    /// <summary>
    /// Reads the numbers of physics files in little-endian byte order, whatever the byte order of
    /// the machine. BinaryReader always reads little-endian (and throws EndOfStreamException on a
    /// short read), so the class only names that contract for the physics file readers.
    /// </summary>
    public class LittleEndianBinaryReader : BinaryReader
    {
        public LittleEndianBinaryReader(Stream input) : base(input)
        {
        }
    }
}
