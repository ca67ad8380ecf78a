using System.IO;

namespace Studio.Connectivity
{
    /// <summary>
    /// Writes the numbers of physics files in little-endian byte order, whatever the byte order of
    /// the machine, so LittleEndianBinaryReader reads them back. BinaryWriter always writes
    /// little-endian, so the class only names that contract for the physics file writers.
    /// </summary>
    public class LittleEndianBinaryWriter : BinaryWriter
    {
        public LittleEndianBinaryWriter(Stream output) : base(output)
        {
        }
    }
}
