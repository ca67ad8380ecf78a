/*
 * Reads MPD text into a returned LDrawFile, or into a given existing one.
 */
using System.IO;

namespace Services.LDraw.Reader
{
    public interface ILDrawMpdFileReader
    {
        LDrawFile Read(TextReader reader, string filePath = null);
        
        public void ReadInto(LDrawFile file, TextReader reader);
    }
}
