/*
 * Writes an LDrawPrimitive to a TextWriter under optional write options.
 */
using System.IO;

namespace Services.LDraw.Writer
{
    public interface ILDrawPrimitiveWriter
    {
        void Write(LDrawPrimitive primitive, TextWriter writer, LDrawFileWriteOptions options = default);
    }
}
