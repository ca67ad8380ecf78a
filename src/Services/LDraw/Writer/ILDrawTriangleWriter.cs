/*
 * Writes an LDrawTriangle to a TextWriter under optional write options.
 */
using System.IO;

namespace Services.LDraw.Writer
{
    public interface ILDrawTriangleWriter
    {
        void Write(LDrawTriangle triangle, TextWriter writer, LDrawFileWriteOptions options = default);
    }
}
