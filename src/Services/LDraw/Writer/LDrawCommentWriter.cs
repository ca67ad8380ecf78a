/*
 * Writes a comment's stored text verbatim as one CRLF-terminated line, adding no prefix.
 */
using System.IO;

namespace Services.LDraw.Writer
{
    public class LDrawCommentWriter : ILDrawCommentWriter
    {
        public void Write(LDrawComment comment, TextWriter writer)
        {
            writer.Write("{0}\r\n", comment.Value);
        }
    }
}
