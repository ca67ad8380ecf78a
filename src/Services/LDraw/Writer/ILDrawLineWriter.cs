/*
 * Writes an LDrawLine to a TextWriter under optional write options.
 */
using System.IO;

namespace Services.LDraw.Writer
{
    public interface ILDrawLineWriter
    {
        void Write(LDrawLine line, TextWriter writer, LDrawFileWriteOptions options = default);
    }
}
