/*
 * Writes an LDrawModel to a TextWriter under optional write options.
 */
using System.IO;

namespace Services.LDraw.Writer
{
    public interface ILDrawModelWriter
    {
        void Write(LDrawModel model, TextWriter writer, LDrawFileWriteOptions options = default);
    }
}
