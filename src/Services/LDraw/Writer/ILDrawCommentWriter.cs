/*
 * Writes an LDrawComment to a TextWriter; it takes no write options.
 */
using System.IO;

namespace Services.LDraw.Writer
{
    public interface ILDrawCommentWriter
    {
        void Write(LDrawComment comment, TextWriter writer);
    }
}
