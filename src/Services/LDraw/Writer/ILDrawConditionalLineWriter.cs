/*
 * Writes an LDrawConditionalLine to a TextWriter under optional write options.
 */
using System.IO;

namespace Services.LDraw.Writer
{
    public interface ILDrawConditionalLineWriter
    {
        void Write(LDrawConditionalLine conditionalLine, TextWriter writer, LDrawFileWriteOptions options = default);
    }
}
