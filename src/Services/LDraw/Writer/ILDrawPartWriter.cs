/*
 * Writes an LDrawPart to a TextWriter under optional write options.
 */
using System.IO;

namespace Services.LDraw.Writer
{
    public interface ILDrawPartWriter
    {
        void Write(LDrawPart part, TextWriter writer, LDrawFileWriteOptions options = default);
    }
}
