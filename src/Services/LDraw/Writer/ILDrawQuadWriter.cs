/*
 * Writes an LDrawQuad to a TextWriter under optional write options.
 */
using System.IO;

namespace Services.LDraw.Writer
{
    public interface ILDrawQuadWriter
    {
        void Write(LDrawQuad quad, TextWriter writer, LDrawFileWriteOptions options = default);
    }
}
