/*
 * Writes an LDrawStep; includeStepCommand defaults to true.
 */
using System.IO;

namespace Services.LDraw.Writer
{
    public interface ILDrawStepWriter
    {
        void Write(LDrawStep step, TextWriter writer, bool includeStepCommand = true, LDrawFileWriteOptions options = default);
    }
}
